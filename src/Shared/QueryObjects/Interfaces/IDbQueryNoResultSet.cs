namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// Запрос без результирующего набора
    /// </summary>
    public interface IDbQueryNoResultSet : IDbQueryBase
    {
        /// <summary>
        /// Метод - обработчик запроса.
        /// </summary>
        /// <param name="recordsAffected">Количество записей, затронутых выполнением запроса</param>
        void OnCompleted(int recordsAffected);
    }
}
