/*
 * Runs a query object as a stored procedure on the connection supplied by the provider, opening it
 * first if it is not already open and leaving it open afterwards. Execute builds a command from
 * the query's Command text and parameters, then dispatches on the query's runtime type. Result-set
 * queries receive a live reader wrapped in SqlServerResults; no-result queries receive the
 * affected row count. Both go through the query's OnCompleted callback.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Jalmevo.Shared.QueryObjects.BE;
using Jalmevo.Shared.QueryObjects.Interfaces;

namespace Jalmevo.Shared.QueryObjects.Impl
{
   internal class SqlServerExecutor : IDbQueryExecutor
   {
      /// <summary>
      /// Must be non-null. Its Connection is read again on every Execute call, so the provider
      /// decides which connection each query uses.
      /// </summary>
      private readonly ISqlConnectionProvider _sqlConnectionProvider;

      public SqlServerExecutor(ISqlConnectionProvider sqlConnectionProvider)
      {
         if (sqlConnectionProvider == null)
            throw new ArgumentNullException("sqlConnectionProvider");
         _sqlConnectionProvider = sqlConnectionProvider;
      }

      public void Execute(IDbQueryBase query)
      {
         if (query == null) throw new ArgumentNullException("query");

         SqlConnection connection = _sqlConnectionProvider.Connection;
         
         if (connection.State != ConnectionState.Open)
         {
            connection.Open();
         }

         using (var cmd = connection.CreateCommand())
         {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = query.Command;

            AddParameters(cmd, query);
            Execute(cmd, query);
         }
      }

      private static void Execute(SqlCommand cmd, IDbQueryBase query)
      {
         // IDbQuery is tested first, so an object that implements both interfaces takes only the
         // reader path.
         var queryAsDbQuery = query as IDbQuery;
         if (queryAsDbQuery != null)
         {
            ExecuteDbQuery(cmd, queryAsDbQuery);
            return;
         }

         var queryAsNoResultsQuery = query as IDbQueryNoResultSet;
         if (queryAsNoResultsQuery != null)
         {
            ExecuteNoResultSet(cmd, queryAsNoResultsQuery);
            return;
         }

         throw new ArgumentException(string.Format("Unknown IDbQueryBase subtype: {0}", query.GetType().FullName), "query");
      }

      private static void ExecuteNoResultSet(SqlCommand cmd, IDbQueryNoResultSet asNoResultsQuery)
      {
         int recordsAffected = cmd.ExecuteNonQuery();
         asNoResultsQuery.OnCompleted(recordsAffected);
      }
      private static void ExecuteDbQuery(SqlCommand cmd, IDbQuery asQuery)
      {
         // The reader is disposed as soon as OnCompleted returns, so the SqlServerResults wrapper
         // must be consumed inside the callback and not kept.
         using (var reader = cmd.ExecuteReader())
         {
            var result = new SqlServerResults(reader);
            asQuery.OnCompleted(result);
         }
      }

      private static void AddParameters(SqlCommand cmd, IDbQueryBase query)
      {
         var queryParameters = query.Parameters;
         if (queryParameters == null) return;
         
         foreach (var param in queryParameters)
         {
            cmd.Parameters.Add(param.Name, param.Type).Value = param.Value;
         }
      }
   }
}
