using Jalmevo.Shared.Contracts;

namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Provides posting tasks to message queue
    /// </summary>
    public interface IAsyncTaskManager
    {
        /// <summary>
        /// Adds the settings of contract
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">Contract name</param>
        /// <param name="serializer">Contract serializer</param>
        /// <param name="settings">Contract settings</param>
        void AddContractSettings<T>(string name, IAsyncTaskContractSettings settings, IContractSerializer serializer);

        /// <summary>
        /// Sends the task
        /// </summary>
        /// <typeparam name="T">Type of contract</typeparam>
        /// <param name="contractName">Name of contract</param>
        /// <param name="task">Task to send</param>
        void SendTask<T>(string contractName, T task);

        /// <summary>
        /// Returns or sets the current application name (service bus identity)
        /// </summary>
        string ApplicationName { get; set; }
    }
}
