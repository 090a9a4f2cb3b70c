namespace Jalmevo.Shared.QueryObjects.Interfaces
{
    /// <summary>
    /// Результирующий набор исполнителя запросов
    /// </summary>
    public interface IDbQueryExecutorResults
    {
        /// <summary>
        /// Переходит к следующей строке в рамках текущего результирующего набора. 
        /// </summary>
        /// <returns>True, если в результирирующем наборе есть еще строки, иначе - false</returns>
        bool MoveNext();

        /// <summary>
        /// Переходит к следующему результирующему набору в последовательности
        /// </summary>
        /// <returns>True, если есть еще результирующие наборы, иначе -- false</returns>
        bool NextResult();

        /// <summary>
        /// Получить значение поля по его имени
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <returns>Значение поля</returns>
        object this[string fieldName] { get; }

        /// <summary>
        /// Получить значение поля по его индексу
        /// </summary>
        /// <param name="fieldIndex"></param>
        /// <returns>Значение поля</returns>
        object this[int fieldIndex] { get; }

        /// <summary>
        /// Возвращает количество строк, затронутых выполнением запроса. 
        /// </summary>
        int RecordsAffected { get; }
    }
}
