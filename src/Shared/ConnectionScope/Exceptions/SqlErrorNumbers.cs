namespace Jalmevo.Shared.ConnectionScope.Exceptions
{
    /// <summary>
    /// Cодержит коды ошибок, возвращаемых Sql-сервером
    /// </summary>
    public enum SqlErrorNumbers
    {
        /// <summary>
        /// When trying to insert a row into a table that contains a unique key; a similar row already exists.
        /// </summary>
        DuplicateKeyRow = 2601
    }
}
