using System;

namespace Jalmevo.Shared.Utils
{
    /// <summary>
    /// Converts between CLR values and DBNull for parameters and reader fields. Strings and byte
    /// arrays map null to DBNull. Guids also map Guid.Empty to DBNull.
    /// </summary>
    public static class NullUtil
    {
        #region String

        /// <summary>
        /// String to DBNull
        /// </summary>
        public static object NullStringToDBNull(string s)
        {
            object o = s;

            if (s == null) o = DBNull.Value;

            return o;
        }

        /// <summary>
        /// StringToDBNull
        /// </summary>
        public static object ToDBNull(string s)
        {
            object o = s;

            if (s == null) o = DBNull.Value;

            return o;
        }

        /// <summary>
        /// DBNull to null String
        /// </summary>
        public static string DBNullToNullString(object o)
        {
            string s = null;

            // Throws InvalidCastException if the value is neither DBNull nor a string. A plain
            // null comes back as null.
            if (!(o is DBNull)) s = (string)o;

            return s;
        }

        /// <summary>
        /// DBNull to empty String
        /// </summary>
        public static string DBNullToEmptyString(object o)
        {
            string s = String.Empty;
            // Only DBNull becomes empty. A plain null input still returns null.
            if (!(o is DBNull)) s = (string)o;
            return s;
        }

        #endregion


        #region Value types (yes, structures too)

        /// <summary>
        /// Value type to DBNull
        /// </summary>
        public static object ValueTypeToDBNull<T>(Nullable<T> x) where T : struct
        {
            if (!x.HasValue) return DBNull.Value;
            return x.Value;
        }
        /// <summary>
        /// Value type to DBNull
        /// </summary>
        public static object ToDBNull<T>(Nullable<T> x) where T : struct
        {
            return ValueTypeToDBNull(x);
        }

        /// <summary>
        /// Reference type to DBNull
        /// </summary>
        public static object ToDBNull<T, TX>(T x, Func<T, TX> predicate) where T : class
        {
            // The predicate's result is returned as is, so a null result gives null rather than
            // DBNull. A null predicate gives DBNull.
            if (x != null && predicate != null) return predicate(x);
            return DBNull.Value;
        }


        /// <summary>
        /// DBNull to a value type value
        /// </summary>
        public static Nullable<T> DBNullToValueType<T>(object o) where T : struct
        {
            if (o is DBNull)
                return null;

            
            // Unboxing needs the exact type: a boxed int read as long? throws
            // InvalidCastException. A plain null returns null.
            return (Nullable<T>)o;
        }

        /// <summary>
        /// DBNull to a value type value
        /// </summary>
        public static T DBNullToDefaultTypeValue<T>(object o) where T : struct
        {
            if (o is DBNull)
                return default(T);

            // A plain null input throws NullReferenceException here instead of returning
            // default(T).
            return (T)o;
        }

        #endregion Value types


        #region object

        /// <summary>
        /// DBNull to null object
        /// </summary>
        public static object DbNullToNullObject(object o)
        {
            if (o is DBNull) return null;
            return o;
        }

        #endregion


        #region Specific Types

        /// <summary>
        /// Byte array to DBNull
        /// </summary>
        public static object NullBytesToDBNull(byte[] bytes)
        {
            object o = bytes;

            if (bytes == null) o = DBNull.Value;

            return o;
        }

        /// <summary>
        /// Byte array to DBNull
        /// </summary>
        public static object ToDBNull(byte[] bytes) 
        {
            return NullBytesToDBNull(bytes);
        }


        /// <summary>
        /// DBNull to Bytes
        /// </summary>
        public static byte[] DBNullToNullBytes(object o)
        {
            byte[] b = null;

            if (!(o is DBNull)) b = (byte[])o;

            return b;
        }

        /// <summary>
        /// Guid to DBNull
        /// </summary>
        public static object GuidToDBNull(Guid g)
        {
            // Guid.Empty is written as NULL, so an empty Guid can never be stored.
            return g == Guid.Empty ? DBNull.Value : (object)g;
        }

        /// <summary>
        /// Guid to DBNull
        /// </summary>
        public static object GuidToDBNull(Guid? g)
        {
            return g == null ? DBNull.Value : GuidToDBNull(g.Value);
        }

        /// <summary>
        /// Guid to DBNull
        /// </summary>
        public static object ToDBNull(Guid g)
        {
            return GuidToDBNull(g);
        }

        /// <summary>
        /// DBNull to Guid
        /// </summary>
        public static Guid DBNullToGuid(object o)
        {
            // The reference comparison works because DBNull.Value is the only instance. A plain
            // null input throws NullReferenceException.
            return o == DBNull.Value ? Guid.Empty : (Guid)o;
        }

        /// <summary>
        /// DBNull to Guid
        /// </summary>
        public static Guid? DBNullToNullableGuid(object o)
        {
            return o == DBNull.Value ? (Guid?)null : (Guid?)o;
        }

        #endregion Specific Types

    }
}
