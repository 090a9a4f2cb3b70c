namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// SQL-команда с результирующим набором
    /// </summary>
    public interface IDbQuery : IDbQueryBase
    {
        /// <summary>
        /// Метод - обработчик результирующего набора
        /// </summary>
        void OnCompleted(IDbQueryExecutorResults results);
    }
}
