/*
 * Thin read-only adapter over a SqlDataReader. MoveNext advances rows, NextResult advances result
 * sets, and both indexers return raw column values from the current row, so database nulls arrive
 * as DBNull.Value.
 */
using System.Data.SqlClient;
using Jalmevo.Shared.QueryObjects.Interfaces;

namespace Jalmevo.Shared.QueryObjects.Impl
{
    internal class SqlServerResults : IDbQueryExecutorResults
    {
        private readonly SqlDataReader _reader;

        public SqlServerResults(SqlDataReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Must be called before the first row can be read.
        /// </summary>
        public bool MoveNext()
        {
            return _reader.Read();
        }

      public bool NextResult()
      {
         return _reader.NextResult();
      }

        public object this[string fieldName]
        {
            get { return _reader[fieldName]; }
        }

        public object this[int fieldIndex]
        {
            get { return _reader[fieldIndex]; }
        }

      public int RecordsAffected
      {
         get { return _reader.RecordsAffected; }
      }
   }
}
