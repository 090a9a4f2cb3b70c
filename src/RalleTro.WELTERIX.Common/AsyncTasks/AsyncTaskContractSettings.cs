/*
 * Holds where an async task contract is addressed: the target host and application, plus the
 * sending application, which AsyncTaskException.TaskDescription renders as To, ToApp and From.
 */
namespace Jalmevo.Shared.AsyncTasks
{
    public class AsyncTaskContractSettings : IAsyncTaskContractSettings
    {
        public AsyncTaskContractSettings()
        {
        }
        
        /// <summary>
        /// Chains to the obsolete overload with a null CurrentAppName, so an instance built this
        /// way shows an empty From in TaskDescription.
        /// </summary>
        public AsyncTaskContractSettings(
            string appHost,
            string appName)
            : this(appHost, appName, null)
        {
        }

        [System.Obsolete("Use IAsyncTaskManager's or MessageAppBasedAsyncTaskDispatcher ApplicationName property instead")]
        public AsyncTaskContractSettings(
            string appHost,
            string appName,
            string currentAppName)
        {
            AppHost = appHost;
            AppName = appName;
            CurrentAppName = currentAppName;
        }

        public string CurrentAppName { get; set; }

        public string AppHost { get; set; }

        public string AppName { get; set; }
    }
}
