/*
 * SQL Server deadlock helpers: one sets the session's deadlock priority to the minimum, -10, so it
 * is chosen as victim first; the other recognises error 1205, the deadlock-victim error.
 */
using System.Data.SqlClient;

namespace Jalmevo.Shared.ConnectionScope
{
    public static class DeadlocksHelper
    {
        public static void SetLowDeadlockPriority(this SqlConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = "SET DEADLOCK_PRIORITY -10";
            command.ExecuteNonQuery();
        }

        public static bool IsDeadlock(SqlException exception)
        {
            return exception != null && exception.Number == 1205;
        }
    }
}
