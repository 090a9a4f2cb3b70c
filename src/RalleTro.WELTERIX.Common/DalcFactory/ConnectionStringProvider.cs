/*
 * Global, settable holder for the connection string provider; it stays null until something
 * assigns it.
 */
namespace Jalmevo.Shared.ConnectionScope
{
    using Jalmevo.Shared.Interfaces;

    public static class ConnectionStringProvider
    {
        public static IConnectionStringProvider Instance { get; set; }
    }
}
