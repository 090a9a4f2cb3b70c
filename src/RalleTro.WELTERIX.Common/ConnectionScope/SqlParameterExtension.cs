namespace Jalmevo.Shared.ConnectionScope
{
    using System;
    using System.Linq;

    /// <summary>
    /// Расширения для создания параметров для SQL-запросов.
    /// </summary>
    public static class SqlParameterExtension
    {
        /// <summary>
        /// Создаёт параметр для оператора LIKE по формуле = N'%' + [значение] + '%'
        /// Если параметра не существует возвращает DBNull;
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Параметр для запроса.</returns>
        public static object ToSqlParameterLikeValue(this string value)
        {
            // Null or empty gives DBNull; otherwise "abc" becomes "%abc%".
            if (String.IsNullOrEmpty(value))
            {
                return System.DBNull.Value;
            }

            return "%" + value + "%";
        }

        /// <summary>
        /// Создаёт параметр для CONTAINS запроса
        /// Если параметр пустой, то возвращает "" = CONTAINS(field, '""')
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Параметр для запроса.</returns>
        public static object ToSqlParameterContainsValue(this string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            
            // Punctuation is removed before wrapping the value as a quoted prefix term, so "foo,
            // bar." becomes "foo bar*" in double quotes. Input made only of punctuation yields an
            // asterisk alone in quotes.
            value = new string(value.Where(c => !char.IsPunctuation(c)).ToArray()).Trim();

            return string.Format("\"{0}*\"", value);
        }
    }
}
