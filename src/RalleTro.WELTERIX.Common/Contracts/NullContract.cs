/*
 * Empty data contract with no members, so its serialized form carries no data.
 */
namespace Jalmevo.Shared.Contracts
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class NullContract
    {
    }
}
