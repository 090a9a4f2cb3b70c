using System.Collections.Generic;

namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Обработчик дополнительных контрактов из очереди
    /// </summary>
    /// <typeparam name="TOutContract">Тип контракта, используемого для создания расширенного контракта</typeparam>
    /// <typeparam name="TContext">Контекст выполнения обработчика</typeparam>
    public interface IAsyncTaskHandler<in TInContract, TOutContract, in TContext>
    {
        /// <summary>
        /// Обработать дополнительный контракт из очереди
        /// </summary>
        /// <param name="context">Контекст обработки контрактов</param>
        /// <param name="task">Обрабатываемый дополнительный контракт</param>
        IEnumerable<AsyncTaskDescription<TOutContract>> Handle(TContext context, TInContract task); 
    }
}
