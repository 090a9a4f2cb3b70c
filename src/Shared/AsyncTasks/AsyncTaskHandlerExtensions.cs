/*
 * Adapts a handler that returns typed task descriptions into the relaxed two-phase handler shape,
 * and creates handlers from factories with a fallback. WrapToFactory stores the handler untyped
 * inside RelaxedHandlerFactory, which ignores the contract name and builds a new RelaxedHandler on
 * each CreateHandler call. In RelaxedHandler, Handle only records the task, and PostHandle later
 * runs the wrapped handler on it. Handle must therefore precede PostHandle.
 */
using System.Linq;

namespace Jalmevo.Shared.AsyncTasks
{
    public static class AsyncTaskHandlerExtensions
    {
        /// <summary>
        /// Обернуть обработчик в фабрику таких обработчиков
        /// </summary>
        /// <typeparam name="TInContract"></typeparam>
        /// <typeparam name="TOutContract"></typeparam>
        /// <typeparam name="TContext"></typeparam>
        /// <param name="handler"></param>
        /// <returns></returns>
        public static IAsyncTaskHandlerFactory WrapToFactory<TInContract, TOutContract, TContext>(
            this IAsyncTaskHandler<TInContract, TOutContract, TContext> handler)
        {
            // TOutContract is carried as a class type argument because CreateHandler's signature
            // has no slot for it.
            return new RelaxedHandlerFactory<TOutContract>(handler);
        }

        /// <summary>
        /// Создать обработчик, если они точно должен быть явно определён
        /// </summary>
        /// <typeparam name="TInContract"></typeparam>
        /// <typeparam name="TContext"></typeparam>
        /// <param name="factory"></param>
        /// <param name="contractName"></param>
        /// <returns></returns>
        public static IAsyncTaskHandlerRelaxed<TInContract, TContext> SafeCreateHandler<TInContract, TContext>(
            this IAsyncTaskHandlerFactory factory, string contractName)
        {
            var safeFactory = factory as ISafeTaskHandlerFactory;
            if (safeFactory != null)
                return safeFactory.SafeCreateHandler<TInContract, TContext>(contractName);

            // For factories without the safe interface, any exception from the named lookup
            // triggers a retry with string.Empty; a failure of that retry propagates to the
            // caller.
            try
            {
                return factory.CreateHandler<TInContract, TContext>(contractName);
            }
            catch
            {
                // fall back to the default handler
                return factory.CreateHandler<TInContract, TContext>(string.Empty);
            }
        }

        internal class RelaxedHandlerFactory<TOutContract> : IAsyncTaskHandlerFactory
        {
            private readonly object _baseHandler;

            public RelaxedHandlerFactory(object baseHandler)
            {
                _baseHandler = baseHandler;
            }
            public IAsyncTaskHandlerRelaxed<TInContract, TContext> CreateHandler<TInContract, TContext>(
                string contractName)
            {
                // The cast throws InvalidCastException when the requested type arguments differ
                // from those of the wrapped handler.
                return new RelaxedHandler<TInContract, TOutContract, TContext>(
                    (IAsyncTaskHandler<TInContract, TOutContract, TContext>)_baseHandler);
            }
        }

        internal class RelaxedHandler<TInContract, TOutContract, TContext> : IAsyncTaskHandlerRelaxed<TInContract,TContext>
        {
            private readonly IAsyncTaskHandler<TInContract, TOutContract, TContext> _baseHandler;
            /// <summary>
            /// Holds one pending task per instance; a second Handle call before PostHandle
            /// overwrites the first.
            /// </summary>
            private TInContract _taskToHandle;

            public RelaxedHandler(IAsyncTaskHandler<TInContract, TOutContract, TContext> baseHandler)
            {
                _baseHandler = baseHandler;
            }

            public void Handle(TContext context, TInContract task)
            {
                _taskToHandle = task;
            }

            public bool PropagateTransactionOnPostHandle
            {
                get { return true; }
            }
            
            public System.Collections.Generic.IList<AsyncTaskDescription> PostHandle(TContext context)
            {
                // ToList forces the base handler's sequence to run inside this call, even when
                // that sequence is lazily produced.
                return
                    _baseHandler.Handle(context, _taskToHandle)
                                .Select(c => AsyncTaskDescription.Create(c.ContractName, c.Task))
                                .ToList();
            }
        }
    }
}
