/*
 * Process-wide holder of the executor factory, defaulting to QueryObjectExecutorFactory. Only this
 * assembly can replace it, and a replacement affects every later caller.
 */
using Jalmevo.Shared.QueryObjects.Impl;
using Jalmevo.Shared.QueryObjects.Interfaces;

namespace Jalmevo.Shared.QueryObjects
{
   public static class QueryObjectExecutor
   {
      private static IQueryObjectExecutorFactory _factory = new QueryObjectExecutorFactory();

      public static IQueryObjectExecutorFactory Factory
      {
         get { return _factory; }
         internal set { _factory = value; }
      }
   }
}
