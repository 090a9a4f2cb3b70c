namespace Jalmevo.Shared.Contracts
{
    /// <summary>
    /// Describes a contract with a name. This is usually need to telling the queue where to route the contract.
    /// </summary>
    public interface INamedContract
    {
        /// <summary>
        /// A name of a contract
        /// </summary>
        string Name { get; set; }
    }
}
