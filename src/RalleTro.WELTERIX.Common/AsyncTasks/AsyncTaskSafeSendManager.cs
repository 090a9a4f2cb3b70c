/*
 * Wraps another IAsyncTaskManager, retrying SendTask with a growing pause and passing every other
 * member straight through.
 */
namespace Jalmevo.Shared.AsyncTasks
{
    using System;
    using System.Threading;

    using Jalmevo.Shared.Contracts;

    public class AsyncTaskSafeSendManager : IAsyncTaskManager
    {
        private readonly IAsyncTaskManager _asyncTaskManager;
        private readonly IAsyncTaskSafeSendManagerSettings _settings;

        public AsyncTaskSafeSendManager(IAsyncTaskManager asyncTaskManager, IAsyncTaskSafeSendManagerSettings settings)
        {
            _asyncTaskManager = asyncTaskManager;
            _settings = settings;
        }

        #region Implementation of IAsyncTaskManager

        /// <summary>
        /// Retries on any exception until SendTaskAttemptsCount attempts have been made, then
        /// rethrows the last one with its stack intact, blocking the calling thread between tries.
        /// The pause in milliseconds is attempts × AttemptIntervalDenominator, capped at
        /// AttemptIntervalMaxDuration. With 100 and 250 and four attempts allowed, the sleeps are
        /// 100, 200 and 250 ms. A count of 1 or less rethrows the first failure.
        /// </summary>
        public void SendTask<T>(string contractName, T task)
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    attempts++;
                    _asyncTaskManager.SendTask(contractName, task);
                    break;
                }
                catch (Exception)
                {
                    if (attempts >= _settings.SendTaskAttemptsCount)
                    {
                        throw;
                    }

                    Thread.Sleep(Math.Min(attempts * _settings.AttemptIntervalDenominator, _settings.AttemptIntervalMaxDuration));
                }
            }
        }

        public void AddContractSettings<T>(string name, IAsyncTaskContractSettings settings, IContractSerializer serializer)
        {
            _asyncTaskManager.AddContractSettings<T>(name, settings, serializer);
        }

        public string ApplicationName
        {
            get
            {
                return _asyncTaskManager.ApplicationName;
            }

            set
            {
                _asyncTaskManager.ApplicationName = value;
            }
        }

        #endregion
    }
}
