namespace Jalmevo.Shared.Enums
{
    /// <summary>
    /// A body storage method
    /// ВНИМАНИЕ! Не менять значения, т.к. данные в таблице Doc хранятся в базах
    /// </summary>
    public enum BodyStorageMethod : int
    {
        /// <summary>
        /// Raw
        /// </summary>
        Raw = 0,
        /// <summary>
        /// Compressed gzip
        /// </summary>
        CompressedGzip = 1,
        /// <summary>
        /// Compressed zip, like DocZip
        /// </summary>
        CompressedZip = 2,
        /// <summary>
        /// Отчет хранится в DocBody
        /// </summary>
        DocumentFormatBodyLink = 3,
        /// <summary>
        /// Attachment identifier
        /// </summary>
        AttachmentLink = 4,
        /// <summary>
        /// The body is stored in AWS S3 object
        /// </summary>
        S3 = 5,
        /// <summary>
        /// The body is stored in simple external storage
        /// </summary>
        ExternalFolder = 6,
        /// <summary>
        /// The body is stored in simple external storage in compressed gzip format
        /// </summary>
        ExternalFolderCompressedGzip = 7,
        /// <summary>
        /// The body is stored in simple external storage in compressed zip format (like DocZip)
        /// </summary>
        ExternalFolderCompressedZip = 8
    }
}
