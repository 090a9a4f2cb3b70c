namespace Jalmevo.Shared.Interfaces
{
    /// <summary>
    /// Сущность, предоставляющая строку подключения
    /// </summary>
    public interface IConnectionStringProvider
    {
        /// <summary>
        /// Получить строку подключения
        /// </summary>
        /// <param name="connectionStringName">Имя строки подключения</param>
        /// <returns>Строка подключения</returns>
        string GetString(string connectionStringName);
        /// <summary>
        /// Получить список строк подключения
        /// </summary>
        /// <param name="connectionStringPrefix">Префикс строк подключения</param>
        /// <returns>Список строк подключения</returns>
        string[] GetStrings(string connectionStringPrefix);
    }
}
