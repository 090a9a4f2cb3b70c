/*
 * Exception for async task failures that keeps the contract settings involved and can render them
 * as a one-line routing description.
 */
namespace Jalmevo.Shared.AsyncTasks
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class AsyncTaskException : Exception
    {
        public AsyncTaskException(string message, IAsyncTaskContractSettings asyncTaskContractSettings)
            : base(message)
        {
            TaskSettings = asyncTaskContractSettings;
        }

        public AsyncTaskException(string message, IAsyncTaskContractSettings asyncTaskContractSettings, Exception inner)
            : base(message, inner)
        {
            TaskSettings = asyncTaskContractSettings;
        }

        protected AsyncTaskException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public IAsyncTaskContractSettings TaskSettings { get; private set; }

        /// <summary>
        /// Formats the settings as To=host;ToApp=app;From=sender. With AppHost "h", AppName "a" and
        /// a null CurrentAppName this yields To=h;ToApp=a;From=. It is null when no settings were
        /// supplied.
        /// </summary>
        public string TaskDescription
        {
            get
            {
                return
                    TaskSettings != null
                        ? string.Format("To={0};ToApp={1};From={2}", TaskSettings.AppHost, TaskSettings.AppName, TaskSettings.CurrentAppName)
                        : null;
            }
        }
    }
}
