/*
 * The default factory: each call builds a new SqlServerExecutor around the given provider, and
 * that executor's constructor rejects a null provider.
 */
using Jalmevo.Shared.QueryObjects.Interfaces;

namespace Jalmevo.Shared.QueryObjects.Impl
{
   internal class QueryObjectExecutorFactory : IQueryObjectExecutorFactory
   {
      public IDbQueryExecutor CreateSqlServerExecutor(ISqlConnectionProvider sqlConnectionProvider)
      {
         return new SqlServerExecutor(sqlConnectionProvider);
      }
   }
}
