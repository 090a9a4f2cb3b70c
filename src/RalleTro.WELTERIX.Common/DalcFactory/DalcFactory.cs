namespace Jalmevo.Shared.ConnectionScope
{
    using System;

    /// <summary>
    /// Заглушка для UnityDalcFactory исключительно для задач тестирования.
    /// </summary>
    /// <typeparam name="T">Тип фабрики.</typeparam>
    public class DalcFactory<T> : IDalcFactory<T>
    {
        /// <summary>
        /// Создает экземпляр фабрики.
        /// </summary>
        /// <returns>Экземпляр фабрики.</returns>
        public T Create()
        {
            // Returns a new instance on each call, and T needs a public parameterless constructor.
            return (T)Activator.CreateInstance(typeof(T));
        }
    }
}
