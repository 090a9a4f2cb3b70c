namespace Jalmevo.Shared.ConnectionScope
{
    /// <summary>
    /// A DALC factory interface
    /// </summary>
    /// <typeparam name="T">A DALC type that should be created</typeparam>
    public interface IDalcFactory<out T>
    {
        /// <summary>
        /// Creates a new DALC instance
        /// </summary>
        /// <returns>A new DALC instance</returns>
        T Create();
    }
}
