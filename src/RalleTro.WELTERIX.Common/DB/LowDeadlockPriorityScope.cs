/*
 * Per-thread flag that is set while an instance is alive. BaseDALC.Connection reads it after
 * opening a connection and lowers that session's deadlock priority.
 */
namespace Jalmevo.Shared.ConnectionScope
{
    using System;
    using System.Threading;

    public class LowDeadlockPriorityScope : IDisposable
    {
        private readonly static ThreadLocal<bool> _active = new ThreadLocal<bool>();

        public LowDeadlockPriorityScope()
        {
            _active.Value = true;
        }

        public static bool Active => _active.Value;

        public void Dispose()
        {
            _active.Value = false;
        }
    }
}
