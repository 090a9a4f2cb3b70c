/*
 * Immutable triple of parameter name, SQL Server type and value; SqlServerExecutor turns each one
 * into a typed command parameter and assigns the value unchanged.
 */
using System.Data;

namespace Jalmevo.Shared.QueryObjects.BE
{
    public class DbQueryParameter
    {
        public DbQueryParameter(string name, SqlDbType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
        public string Name { get; private set; }
        public SqlDbType Type { get; private set; }
        public object Value { get; private set; }
    }
}
