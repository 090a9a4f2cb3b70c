namespace Jalmevo.Shared.ConnectionScope
{
    /// <summary>
    /// Шардовый селектор, возвращающий только номер шарда, без строки подключения 
    /// </summary>
    public interface ISimpleShardSelector
    {
        /// <summary>
        /// Выбрать шард
        /// </summary>
        /// <returns></returns>
        int Select();
    }
}
