namespace Jalmevo.Shared.Interfaces
{
    /// <summary>
    /// Поставщик внешних зависимостей
    /// </summary>
    public interface IExternalDependencyProvider
    {
        /// <summary>
        /// Инстанциировать зависимость
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Resolve<T>();

        /// <summary>
        /// Инстанциировать зависимость с именем
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        T Resolve<T>(string name);
    }
}
