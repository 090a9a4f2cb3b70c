namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// Исполнитель хранимых процедур с результирующим набором
    /// </summary>
    public interface IDbQueryExecutor
    {
        /// <summary>
        /// Выполнить хранимую процедуру
        /// </summary>
        /// <param name="query"></param>
        void Execute(IDbQueryBase query);
    }
}
