/*
 * Pairs a contract name with a task payload, either strongly typed through the generic class or
 * stored as object with its type kept alongside.
 */
namespace Jalmevo.Shared.AsyncTasks
{
    public class AsyncTaskDescription<T>
    {
        public AsyncTaskDescription(string contractName, T task)
        {
            ContractName = contractName;
            Task = task;
        }

        public string ContractName { get; private set; }

        public T Task { get; private set; }
    }

    public class AsyncTaskDescription
    {
        private AsyncTaskDescription(string contractName, System.Type taskType, object task)
        {
            ContractName = contractName;
            TaskType = taskType;
            Task = task;
        }

        public string ContractName { get; private set; }

        public object Task { get; private set; }

        public System.Type TaskType { get; private set; }

        /// <summary>
        /// Only way to build the non-generic form. TaskType is the compile-time T, not the runtime
        /// type, so Create&lt;object&gt;("n", "s") records object while Task holds a string.
        /// </summary>
        public static AsyncTaskDescription Create<T>(string contractName, T task)
        {
            return new AsyncTaskDescription(contractName, typeof(T), task);
        }
    }
}
