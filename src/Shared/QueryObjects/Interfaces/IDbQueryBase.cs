using System.Collections.Generic;

using Jalmevo.Shared.QueryObjects.BE;

namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// Интерфейс команды SQL
    /// </summary>
    public interface IDbQueryBase
    {
        /// <summary>
        /// Текст хранимой процедуры
        /// </summary>
        string Command { get; }

        /// <summary>
        /// Список параметров хранимой процедуры
        /// </summary>
        IEnumerable<DbQueryParameter> Parameters { get; }
    }
}
