namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Фабрика обработчиков расширенных контрактов
    /// </summary>
    public interface IAsyncTaskHandlerFactory
    {
        /// <summary>
        /// Создать обработчик, рассчитанный на имя контракта. Попытка создания обработчика за пределами этого рассчёта закончится исключением.
        /// </summary>
        /// <param name="contractName">Имя контракта, известное в момент создания</param>
        /// <returns></returns>
        IAsyncTaskHandlerRelaxed<TInContract, TContext> CreateHandler<TInContract, TContext>(string contractName);
    }
}
