namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Фабрика обработчиков, в которой созданные обработчики точно должны быть определены явно
    /// </summary>
    internal interface ISafeTaskHandlerFactory : IAsyncTaskHandlerFactory
    {
        /// <summary>
        /// Создать обработчик, рассчитанный на конкретное имя контракта, по казанному в параметре contractName. 
        /// Попытка его создания с именем, отличным от указанного, может закончиться исключением.
        /// </summary>
        /// <typeparam name="TInContract"></typeparam>
        /// <typeparam name="TContext"></typeparam>
        /// <param name="contractName"></param>
        /// <returns></returns>
        IAsyncTaskHandlerRelaxed<TInContract, TContext> SafeCreateHandler<TInContract, TContext>(string contractName);
    }
}
