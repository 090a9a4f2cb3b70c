/*
 * Value-equality key for the connection pool. Two keys match when their names are equal by
 * ordinal, case-sensitive comparison and their contexts are equal by Equals or both null. So
 * ("CS", null) matches another ("CS", null) but not ("cs", null). The hash XORs the two hashes,
 * using zero for a null context.
 */
using System;

namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Ключ пула подключений</summary>
    public class SharableConnectionScopeKey
    {
        private readonly string _name;
        private readonly object _context;

        public SharableConnectionScopeKey(string name, object context)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            _name = name;
            _context = context;
        }

        public string Name { get { return _name; } }
        public object Context { get { return _context; } }

        public override bool Equals(object obj)
        {
            var key = obj as SharableConnectionScopeKey;
            return key != null && (
                 Equals(_name, key._name) &&
                 Equals(_context, key._context) );
        }

        public override int GetHashCode()
        {
            return _name.GetHashCode() ^
                  ( _context == null ? 0 : _context.GetHashCode() );
        }
    }
}
