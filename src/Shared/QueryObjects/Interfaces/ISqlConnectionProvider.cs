using System.Data.SqlClient;

namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// Поставщик подключения Sql-сервера
    /// </summary>
    public interface ISqlConnectionProvider
    {
        /// <summary>
        /// Подключение(открытое)
        /// </summary>
        SqlConnection Connection { get; }
    }
}
