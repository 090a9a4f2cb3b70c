using Jalmevo.Shared.QueryObjects;

namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// Фабрика исполнителей запросов
    /// </summary>
    public interface IQueryObjectExecutorFactory
    {
        /// <summary>
        /// Создать исполнителя запросов для Sql-сервера
        /// </summary>
        /// <param name="sqlConnectionProvider"></param>
        /// <returns></returns>
        IDbQueryExecutor CreateSqlServerExecutor(ISqlConnectionProvider sqlConnectionProvider);
    }
}
