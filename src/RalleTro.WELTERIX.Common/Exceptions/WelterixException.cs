/*
 * Base application exception that gives every instance its own Guid string Id and lets handlers
 * mark it as logged or attach a message for asynchronous display.
 */
namespace Jalmevo.Shared.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    #pragma warning disable 1591
    [Serializable] 
    public class WelterixException : Exception
    {
        public WelterixException() { }
        public WelterixException(string message) : base(message) { }
        public WelterixException(string message, Exception inner) : base(message, inner) { }
        protected WelterixException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Set by a field initializer, so each new instance gets a fresh Id, which the setter can
        /// overwrite.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        public string Id { get { return this._id; } set { this._id = value; } }
        public bool IsAlreadyLogged { get; set; }

        /// <summary>
        /// Сообщение вместо deaultMessage из WelterixExceptionMessageDisplay для пользователя при
        /// асинхронном выводе
        /// </summary>
        public string CustomMessageForAsyncOutput { get; set; }
    }
}
