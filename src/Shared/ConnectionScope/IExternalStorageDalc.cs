using System;
using Jalmevo.Shared.Enums;

namespace Jalmevo.Shared.ConnectionScope
{
    /// <summary>
    /// Adds string identifiers to IDalc. Every call also takes a StorageItem naming the kind of
    /// object, so an id is read together with its StorageItem. SetBody reports failure by returning
    /// false, and as an out parameter id is assigned even then.
    /// </summary>
    public interface IExternalStorageDalc : IDalc
    {
        /// <summary>
        /// Updates a composite document
        /// </summary>
        /// <param name="body">Gzip-compressed document body</param>
        /// <param name="id">New identifier for the object</param>
        /// <param name="storageItem">Object identificator in external storage</param>
        /// <returns>True if set body was successfull or False overwise</returns>
        bool SetBody(byte[] body, out string id, StorageItem storageItem);

        /// <summary>
        /// Updates a composite document
        /// </summary>
        /// <param name="body">Gzip-compressed document body</param>
        /// <param name="id">New identifier for the object</param>
        /// <param name="storageItem">Object identificator in external storage</param>
        /// <param name="dateTime"></param>
        /// <returns>True if set body was successfull or False overwise</returns>
        bool SetBody(byte[] body, out string id, StorageItem storageItem, DateTime dateTime);

        /// <summary>
        /// Gets a composite document by its identifier
        /// </summary>
        /// <param name="id">The object identifier</param>
        /// <param name="storageItem">Object identificator in external storage</param>
        /// <returns>Gzip-compressed body</returns>
        byte[] GetBody(string id, StorageItem storageItem);

        /// <summary>
        /// Deletes an object
        /// </summary>
        /// <param name="id">The object identifier</param>
        /// <param name="storageItem">Object identificator in external storage</param>
        void DeleteBody(string id, StorageItem storageItem);
    }
}
