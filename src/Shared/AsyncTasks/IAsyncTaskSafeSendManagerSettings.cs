namespace Jalmevo.Shared.AsyncTasks
{
    /// <summary>
    /// Настройки менеджера передачи задач
    /// </summary>
    public interface IAsyncTaskSafeSendManagerSettings
    {
        /// <summary>
        /// Количество попыток отправить задачу
        /// </summary>
        int SendTaskAttemptsCount { get; }

        /// <summary>
        /// Знаменатель выражения получения интервала попытки при многопоточной попытке отправки задачи
        /// </summary>
        int AttemptIntervalDenominator { get; }

        /// <summary>
        /// Ограничение интервала попытки при многопточной попытке отправки задачи
        /// </summary>
        int AttemptIntervalMaxDuration { get; }
    }
}
