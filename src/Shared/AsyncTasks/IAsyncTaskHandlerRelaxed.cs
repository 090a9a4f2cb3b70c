using System.Collections.Generic;

namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Обработчик дополнительных контрактов из очереди
    /// </summary>
    /// <typeparam name="TContext">Контекст выполнения обработчика</typeparam>
    public interface IAsyncTaskHandlerRelaxed<in TInContract, in TContext> 
    {
        /// <summary>
        /// Обработать дополнительный контракт из очереди
        /// </summary>
        /// <param name="context">Контекст обработки контрактов</param>
        /// <param name="task">Обрабатываемый дополнительный контракт</param>
        void Handle(TContext context, TInContract task);

        /// <summary>
        /// Определяет, должна ли транзакция быть передана в PostHandle
        /// </summary>
        bool PropagateTransactionOnPostHandle { get; }

        /// <summary>
        /// Встроенный обработчик
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Список расширенных контрактов для добавления в очередь</returns>
        IList<AsyncTaskDescription> PostHandle(TContext context);
    }
}
