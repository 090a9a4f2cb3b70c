/*
 * Exception for a contract that cannot be handled, carrying the contract name and CLR type. As a
 * WelterixException it also gets a unique Id and the already-logged flag.
 */
namespace Jalmevo.Shared.AsyncTasks
{
    using System;
    using System.Runtime.Serialization;

    using Jalmevo.Shared.Exceptions;

    [Serializable]
    public class ContractViolationException : WelterixException
    {
        public string ContractName { get; set; }

        public Type ContractType { get; set; }

        /// <summary>
        /// Leaves the message to the base default. The data-contract serializer passes a null
        /// ContractName when deserialization fails.
        /// </summary>
        public ContractViolationException(string contractName, Type contractType)
        {
            ContractName = contractName;
            ContractType = contractType;
        }

        public ContractViolationException(string contractName, Type contractType, string message)
            : base(message)
        {
            ContractName = contractName;
            ContractType = contractType;
        }

        public ContractViolationException(string contractName, Type contractType, string message, System.Exception inner)
            : base(message, inner)
        {
            ContractName = contractName;
            ContractType = contractType;
        }

        protected ContractViolationException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
