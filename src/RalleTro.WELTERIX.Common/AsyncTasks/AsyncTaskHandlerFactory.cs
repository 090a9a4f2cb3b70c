/*
 * Registry that maps a contract name plus an input-contract type and a context type to a factory
 * delegate, and builds handlers on request. Registrations without a name are stored under the
 * empty string, which is also the name CreateHandler uses when none is given. CreateHandler needs
 * an exact match, while SafeCreateHandler falls back to the empty-name registration when the named
 * one is missing. Each call invokes the stored delegate again, so whether handlers are shared
 * depends on the delegate.
 */
using System;
using System.Collections.Generic;

namespace Jalmevo.Shared.AsyncTasks
{
    public class AsyncTaskHandlerFactory : ISafeTaskHandlerFactory
    {
        /// <summary>
        /// Keyed by (contract name, TInContract, TContext). Values are stored untyped and cast back
        /// on retrieval; the cast holds because registration only accepts delegates that return the
        /// matching handler type.
        /// </summary>
        private readonly IDictionary<Tuple<string, Type, Type>, Func<object>> _factoryMethods = new Dictionary<Tuple<string, Type, Type>, Func<object>>();

        public IAsyncTaskHandlerRelaxed<TInContract, TContext> CreateHandler<TInContract, TContext>()
        {
            return CreateHandler<TInContract, TContext>(string.Empty);
        }

        public IAsyncTaskHandlerRelaxed<TInContract, TContext> CreateHandler<TInContract, TContext>(string contractName)
        {
            if (contractName == null)
            {
                throw new ArgumentNullException(nameof(contractName));
            }

            if (!_factoryMethods.TryGetValue(Tuple.Create(contractName, typeof(TInContract), typeof(TContext)), out var createMethod))
            {
                throw new InvalidOperationException($"Не зарегистрирован хэндлер для пары типов {typeof(TInContract)}/{typeof(TContext)}");
            }

            return (IAsyncTaskHandlerRelaxed<TInContract, TContext>)createMethod.Invoke();
        }

        /// <summary>
        /// Example: with only an empty-name registration, SafeCreateHandler("orders") misses the
        /// first lookup and returns the default handler, whereas CreateHandler("orders") throws
        /// InvalidOperationException naming the two types.
        /// </summary>
        public IAsyncTaskHandlerRelaxed<TInContract, TContext> SafeCreateHandler<TInContract, TContext>(string contractName)
        {
            if (contractName == null)
            {
                throw new ArgumentNullException(nameof(contractName));
            }

            // ищем по умолчанию
            if (!_factoryMethods.TryGetValue(Tuple.Create(contractName, typeof(TInContract), typeof(TContext)), out var createMethod)
                && !_factoryMethods.TryGetValue(Tuple.Create(string.Empty, typeof(TInContract), typeof(TContext)), out createMethod))
            {
                throw new InvalidOperationException($"Не зарегистрирован хэндлер для пары типов {typeof(TInContract)}/{typeof(TContext)}");
            }

            return (IAsyncTaskHandlerRelaxed<TInContract, TContext>)createMethod.Invoke();
        }

        public void AddHandlerFactory<TInContract, TContext>(Func<IAsyncTaskHandlerRelaxed<TInContract, TContext>> factoryMethod)
        {
            // Dictionary.Add throws ArgumentException when the same name and type pair is
            // registered twice, so each key can be registered only once.
            _factoryMethods.Add(Tuple.Create(string.Empty, typeof(TInContract), typeof(TContext)), factoryMethod);
        }

        public void AddHandlerFactory<TInContract, TContext>(string contractName, Func<IAsyncTaskHandlerRelaxed<TInContract, TContext>> factoryMethod)
        {
            _factoryMethods.Add(Tuple.Create(contractName, typeof(TInContract), typeof(TContext)), factoryMethod);
        }
    }
}
