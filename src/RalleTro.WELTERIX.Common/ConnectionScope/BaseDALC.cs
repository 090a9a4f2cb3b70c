/*
 * Base for data-access classes that take SQL connections from a connection scope and move document
 * bodies between the database and compressed or external storage. Writes go through
 * TransformBody(body, out method), which chooses the external folder, S3 or in-row compression and
 * returns the bytes to store plus the method used. That method must be saved with the bytes,
 * because TransformBody(body, method) on read uses it to decompress or to fetch from the matching
 * container. Deletion asks the derived class for the stored method and external key, then removes
 * the row and, for external methods, the external body. Storage containers are resolved lazily
 * from the service locator.
 */
namespace Jalmevo.Shared.ConnectionScope
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Runtime.InteropServices;

    using RalleTro.WELTERIX.Common.DALC;

    using Jalmevo.Shared.Enums;
    using Jalmevo.Shared.Extensions;

    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// Базовый класс для DALC движков НЕ хранимых процедур. Содержит методы GetStorageMethod и GetExternalStorageIdentifier
    /// для удаления тел документов и присоединенных файлов из внешних хранилищ.
    /// </summary>
    public abstract class BaseDALC : IDisposable
    {
        private SqlConnection _explicitSqlConnection;
        private IConnectionScope _explicitConnectionScope;
        private SqlConnection _connection;
        private IDalc _documentBodyContainer;
        private IDalc _attachmentContainer;
        private IS3Dalc _s3Container;
        private static IExternalFolderDalc _externalFolderContainer;

        /// <summary>
        /// Bodies must be longer than this many bytes before they are compressed; see the example
        /// at the in-row compression step.
        /// </summary>
        public int MinNonCompressedDatalength { get; set; }

        public bool UseCompression { get; set; }

        /// <summary>
        /// Passed with every storage container call (GetBody, SetBody, DeleteBody) alongside the
        /// key.
        /// </summary>
        public virtual StorageItem StorageItem { get; set; }

        /// <summary>
        /// Derived classes opt in. When both this and CanUseExternalFolder are true,
        /// GetPriorityStorageMethod picks the external folder over S3.
        /// </summary>
        protected virtual bool CanUseS3 => false;

        protected virtual bool CanUseExternalFolder => false;

        /// <summary>
        /// Callback that deletes an entity's database row. ProcessDeleteEntity decides when it runs
        /// relative to external cleanup.
        /// </summary>
        public delegate void DeleteEntity(Guid entityId);

        /// <summary>
        /// Compression is off by default, so the write path stores bodies raw until a caller sets
        /// UseCompression.
        /// </summary>
        protected BaseDALC()
        {
            UseCompression = false;
        }

        /// <summary>
        /// Connections then come from this scope instead of the ambient
        /// ConnectionScopeBase.Current.
        /// </summary>
        protected BaseDALC(IConnectionScope explicitConnectionScope)
        {
            _explicitConnectionScope = explicitConnectionScope;
            UseCompression = false;
        }

        /// <summary>
        /// Resolves the connection once and caches it: first the instance's own connection or the
        /// scope passed to the constructor, otherwise the ambient ConnectionScopeBase.Current. It
        /// throws InvalidOperationException when none of these exists. On every access a connection
        /// that is not open gets opened. Low deadlock priority is applied only right after that
        /// open, and only when a LowDeadlockPriorityScope is active on the current thread; an
        /// already open connection keeps whatever priority it had.
        /// </summary>
        protected SqlConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    if (_explicitSqlConnection != null)
                    {
                        _connection = _explicitSqlConnection;
                    }
                    else if (_explicitConnectionScope != null)
                    {
                        _connection = _explicitConnectionScope.Connection;
                    }
                    else
                    {
                        var connectionScope = RalleTro.WELTERIX.Common.DALC.ConnectionScopeBase.Current;
                        if (connectionScope == null)
                        {
                            throw new InvalidOperationException("No connection scope found.");
                        }

                        _connection = connectionScope.Connection;
                    }
                }

                if (_connection.State != ConnectionState.Open)
                {
                    _connection.Open();
                    if (LowDeadlockPriorityScope.Active)
                    {
                        DeadlocksHelper.SetLowDeadlockPriority(_connection);
                    }
                }

                return _connection;
            }
        }

        /// <summary>
        /// Меняет формат тела после чтения из БД.
        /// </summary>
        /// <param name="body">Тело документа.</param>
        /// <param name="method">Указывает способ хранения тела (отвечает за сжатие/предварительную обработку).</param>
        /// <returns>Преобразованное тело документа (например, распакованное).</returns>
        protected byte[] TransformBody(byte[] body, BodyStorageMethod method)
        {
            // Null and empty bodies pass through unchanged, so nothing is fetched for them
            // whatever the method.
            if (body == null || body.Length == 0)
            {
                return body;
            }

            switch (method)
            {
                // The compressed methods decompress only when the bytes carry the matching
                // signature. Data without it is returned as it is.
                case BodyStorageMethod.CompressedGzip:
                    if (body.IsGZipped())
                    {
                        body = body.DecompressGZip();
                    }

                    break;
                case BodyStorageMethod.CompressedZip:
                    if (body.IsZipped())
                    {
                        body = body.DecompressZip();
                    }

                    break;
                // For the link methods the stored bytes are a 16-byte Guid, and the Guid
                // constructor throws ArgumentException for any other length.
                case BodyStorageMethod.DocumentFormatBodyLink:
                    return this.DocumentBodyContainer.GetBody(new Guid(body));
                case BodyStorageMethod.AttachmentLink:
                    return this.AttachmentContainer.GetBody(new Guid(body));
                // The stored bytes are the key the write path encoded with Encoding.Default. Both
                // directions must therefore use the same encoding.
                case BodyStorageMethod.S3:
                    {
                        var key = System.Text.Encoding.Default.GetString(body);
                        return S3Container.GetBody(key, StorageItem);
                    }

                case BodyStorageMethod.ExternalFolder:
                    return ExternalFolderContainer.GetBody(System.Text.Encoding.Default.GetString(body), StorageItem);

                // The write path gzips before upload, so the fetched bytes are decompressed here,
                // again only when they carry the gzip signature.
                case BodyStorageMethod.ExternalFolderCompressedGzip:
                {
                    var preBody = ExternalFolderContainer.GetBody(System.Text.Encoding.Default.GetString(body), StorageItem);
                    return !preBody.IsGZipped() ? preBody : preBody.DecompressGZip();
                }

                case BodyStorageMethod.ExternalFolderCompressedZip:
                {
                    var preBody = ExternalFolderContainer.GetBody(System.Text.Encoding.Default.GetString(body), StorageItem);
                    return !preBody.IsZipped() ? preBody : preBody.DecompressZip();
                }
            }

            // Raw, and any method not listed above, returns the stored bytes unchanged.
            return body;
        }

        /// <summary>
        /// Контейнер по работе с ссылками на тела форматов.
        /// </summary>
        private IDalc DocumentBodyContainer => _documentBodyContainer ?? (_documentBodyContainer = ServiceLocator.Current.GetInstance<IDalc>(BodyStorageMethod.DocumentFormatBodyLink.ToString()));

        /// <summary>
        /// Контейнер по работе с ссылками на прикреплённые файлы.
        /// </summary>
        private IDalc AttachmentContainer => _attachmentContainer ?? (_attachmentContainer = ServiceLocator.Current.GetInstance<IDalc>(BodyStorageMethod.AttachmentLink.ToString()));
            
        /// <summary>
        /// Resolved on first use and cached per instance, like the two link containers.
        /// </summary>
        private IS3Dalc S3Container => _s3Container ?? (_s3Container = ServiceLocator.Current.GetInstance<IS3Dalc>());

        /// <summary>
        /// Static, so the container is shared by every BaseDALC. The setter replaces it for all
        /// instances, and assigning null makes the next read resolve it again from the service
        /// locator.
        /// </summary>
        public static IExternalFolderDalc ExternalFolderContainer
        {
            get => _externalFolderContainer ?? (_externalFolderContainer = ServiceLocator.Current.GetInstance<IExternalFolderDalc>());
            set => _externalFolderContainer = value;
        }

        /// <summary>
        /// Производит удаление сущности в зависимости от способа её хранения.
        /// </summary>
        /// <param name="entityId">Идентификатор удаляемой сущности.</param>
        /// <param name="deleteEntityMethod">Метод, отвечающий за удаление данных из БД.</param>
        protected void ProcessDeleteEntity(Guid entityId, DeleteEntity deleteEntityMethod)
        {
            // Needs GetStorageMethod to be overridden, since the base version throws
            // NotSupportedException. The three external-folder methods share one container.
            switch (GetStorageMethod(entityId))
            {
                case BodyStorageMethod.S3:
                    DeleteExternalEntity(entityId, deleteEntityMethod, S3Container);
                    break;
                case BodyStorageMethod.ExternalFolder:
                case BodyStorageMethod.ExternalFolderCompressedGzip:
                case BodyStorageMethod.ExternalFolderCompressedZip:
                    DeleteExternalEntity(entityId, deleteEntityMethod, ExternalFolderContainer);
                    break;
                default:
                    deleteEntityMethod(entityId);
                    break;
            }
        }

        /// <summary>
        /// Получает метод хранения сущностей из внешнего хранилища.
        /// </summary>
        /// <param name="id">Идентификатор сохраненного документа в БД.</param>
        /// <returns>Метод хранения сущностей из внешнего хранилища.</returns>
        public virtual BodyStorageMethod GetStorageMethod(Guid id)
        {
            // Any derived class that calls ProcessDeleteEntity must override this, because the
            // base implementation always throws.
            throw new NotSupportedException("Метод не реализован для класса доступа к данным");
        }

        /// <summary>
        /// Метод получения идентификатора для внешнего хранилища.
        /// </summary>
        /// <param name="id">Идентификатор сохраненного документа в БД.</param>
        protected virtual string GetExternalStorageIdentifier(Guid id)
        {
            // Reached only for S3 and external-folder deletes. Those derived classes must override
            // it, or the delete throws before the row is removed.
            throw new NotSupportedException("Метод не реализован для класса доступа к данным");
        }

        /// <summary>
        /// Меняет формат тела, перед записью в БД.
        /// </summary>
        /// <param name="body">Тело документа.</param>
        /// <param name="methodUsed">Использованный метод хранения.</param>
        /// <returns>Преобразованное тело документа.</returns>
        protected byte[] TransformBody(byte[] body, out BodyStorageMethod methodUsed)
        {
            // Raw is the result for every exit that stores the bytes unchanged, including null or
            // empty input and a failed S3 upload.
            methodUsed = BodyStorageMethod.Raw;
            if (body == null || body.Length == 0)
            {
                return body;
            }

            // Passing Raw means the result is never null. It is ExternalFolder or S3 when enabled
            // and Raw otherwise; no case below handles Raw, so control falls through to in-row
            // compression.
            var repositoryMethod = GetPriorityStorageMethod(methodUsed);

            if (repositoryMethod != null)
            {
                switch (repositoryMethod.Value)
                {
                    case BodyStorageMethod.S3:
                    {
                        // If the upload fails, the body is stored in the row uncompressed, with
                        // the method left at Raw.
                        if (!S3Container.SetBody(body, out var key, StorageItem))
                        {
                            return body;
                        }

                        methodUsed = repositoryMethod.Value;
                        return System.Text.Encoding.Default.GetBytes(key);
                    }
                    case BodyStorageMethod.ExternalFolder:
                    {
                        // Compression is decided before upload, so a compressible body is gzipped
                        // and marked ExternalFolderCompressedGzip; the read path undoes this.
                        if (ShouldCompress(body))
                        {
                            methodUsed = BodyStorageMethod.ExternalFolderCompressedGzip;
                            body = body.CompressGZip();
                        }
                        else
                        {
                            methodUsed = BodyStorageMethod.ExternalFolder;
                        }

                        if (!ExternalFolderContainer.SetBody(body, out var key, StorageItem))
                        {
                            // After a failed upload the body goes into the row, gzipped or not.
                            // The method drops to CompressedGzip or Raw to match the bytes
                            // actually returned.
                            methodUsed = methodUsed == BodyStorageMethod.ExternalFolder ? BodyStorageMethod.Raw : BodyStorageMethod.CompressedGzip;
                            return body;
                        }

                        // methodUsed was already set above. The row stores only the key.
                        return System.Text.Encoding.Default.GetBytes(key);
                    }
                }
            }

            // In-row path. ShouldCompress requires length > MinNonCompressedDatalength,
            // UseCompression on, and data that is not already gzip, zip or RAR. With a minimum of
            // 1024 and compression on, a 2000-byte plain body is compressed with
            // DefaultBodyStorageMethod (gzip unless overridden). A 500-byte body, or one that is
            // already an archive, stays Raw.
            if (ShouldCompress(body))
            {
                switch (methodUsed = DefaultBodyStorageMethod)
                {
                    case BodyStorageMethod.CompressedGzip:
                        return body.CompressGZip();
                    case BodyStorageMethod.CompressedZip:
                        return body.CompressZip();
                }
            }

            return body;
        }

        /// <summary>
        /// Returns the first enabled external store in fixed order, external folder before S3.
        /// Otherwise it returns the argument unchanged, which may be null.
        /// </summary>
        protected BodyStorageMethod? GetPriorityStorageMethod(BodyStorageMethod? defaulBodyStorageMethod)
        {
            var externalStorageItem = new Tuple<BodyStorageMethod, bool>[]
            {
                new Tuple<BodyStorageMethod, bool>(BodyStorageMethod.ExternalFolder, CanUseExternalFolder),
                new Tuple<BodyStorageMethod, bool>(BodyStorageMethod.S3, CanUseS3)
            }.FirstOrDefault(x => x.Item2);
            if (externalStorageItem != null)
            {
                return externalStorageItem.Item1;
            }

            return defaulBodyStorageMethod;
        }

        /// <summary>
        /// Производит удаление сущности из внешнего хранилища.
        /// </summary>
        /// <param name="entityId">Идентификатор удаляемой сущности.</param>
        /// <param name="deleteEntityMethod">Метод, отвечающий за удаление данных из БД.</param>
        /// <param name="container">Контейнер для удаления данных из внешнего хранилища.</param>
        private void DeleteExternalEntity(Guid entityId, DeleteEntity deleteEntityMethod, IExternalStorageDalc container)
        {
            // The external key is fetched before the row is deleted, and the external body is
            // deleted only after deleteEntityMethod returns. If the row deletion throws, the
            // external body remains.
            var externalStorageIdentifier = GetExternalStorageIdentifier(entityId);
            deleteEntityMethod(entityId);
            container.DeleteBody(externalStorageIdentifier, StorageItem);
        }

        /// <summary>
        /// Метод хранения тела по умолчанию.
        /// </summary>
        protected virtual BodyStorageMethod DefaultBodyStorageMethod => BodyStorageMethod.CompressedGzip;

        /// <summary>
        /// Метод, который говорит, надо ли данные сжимать.
        /// </summary>
        /// <param name="data">Данные для проверки.</param>
        /// <returns>True, если надо сжимать, иначе — false.</returns>
        protected bool ShouldCompress(byte[] data) => data.Length > MinNonCompressedDatalength && UseCompression && !data.IsArchive();

        #region SQL Table parameter helpers
        /// <summary>
        /// Builds a one-column table with column "id" for a table-valued SQL parameter. A null
        /// sequence gives an empty table rather than null.
        /// </summary>
        protected static DataTable CreateTableFromListOfInt(IEnumerable<int> values)
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));

            if (values != null)
            {
                foreach (int value in values)
                {
                    table.Rows.Add(value);
                }
            }

            return table;
        }

        /// <summary>
        /// Same shape as CreateTableFromListOfInt, with Guid values in the "id" column.
        /// </summary>
        protected static DataTable ConvertToListOfGuids(IEnumerable<Guid> values)
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(Guid));

            if (values != null)
            {
                foreach (var value in values)
                {
                    table.Rows.Add(value);
                }
            }

            return table;
        }

        /// <summary>
        /// Null entries become DBNull rows, so the row count always equals the number of input
        /// items.
        /// </summary>
        protected static DataTable ConvertToListOfGuids(IEnumerable<Guid?> values)
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(Guid));

            if (values != null)
            {
                foreach (var value in values)
                {
                    table.Rows.Add(value.HasValue ? (object)value.Value : System.DBNull.Value);
                }
            }

            return table;
        }

        /// <summary>
        /// Same as CreateTableFromListOfInt except that the column is named "value".
        /// </summary>
        protected static DataTable ConvertToListOfInts(IEnumerable<int> values)
        {
            var table = new DataTable();
            table.Columns.Add("value", typeof(int));

            if (values != null)
            {
                foreach (int value in values)
                {
                    table.Rows.Add(value);
                }
            }

            return table;
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only drops references and ignores the disposing flag; the connection is neither closed
        /// nor disposed here. A later Connection access would resolve again from the ambient scope.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _connection = null;
            _explicitConnectionScope = null;
            _explicitSqlConnection = null;
        }
    }
}
