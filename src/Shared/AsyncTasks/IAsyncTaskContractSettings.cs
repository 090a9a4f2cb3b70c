using System;

namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Defines the settings of async task contracts
    /// </summary>
    public interface IAsyncTaskContractSettings
    {
        /// <summary>
        /// Using this property raises a compiler warning; the attribute names ApplicationName as
        /// the replacement.
        /// </summary>
        [Obsolete("Use IAsyncTaskManager's or MessageAppBasedAsyncTaskDispatcher ApplicationName property instead")]
        string CurrentAppName { get; }

        /// <summary>
        /// Application host
        /// </summary>
        string AppHost { get; }

        /// <summary>
        /// Application name
        /// </summary>
        string AppName { get; }
    }
}
