using System;

namespace Jalmevo.Shared.ConnectionScope
{
    /// <summary>
    /// Reads stored composite documents by Guid; bodies come back gzip-compressed.
    /// </summary>
    public interface IDalc
    {
        /// <summary>
        /// Gets a composite document by its identifier
        /// </summary>
        /// <param name="id">The object identifier</param>
        /// <returns>Gzip-compressed body</returns>
        byte[] GetBody(Guid id);
    }
}
