/*
 * Converts a boxed integral value, such as a database column value, to BodyStorageMethod. Numbers
 * without a named member convert unchanged.
 */
namespace Jalmevo.Shared.Enums
{
    public static class ObjectToBodyStorageMethod
    {
        public static BodyStorageMethod ToBodyStorageMethod(this object obj)
        {
            return (BodyStorageMethod)System.Enum.ToObject(typeof(BodyStorageMethod), obj);
        }
    }
}
