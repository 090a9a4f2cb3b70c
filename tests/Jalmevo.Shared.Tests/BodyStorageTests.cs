/*
 * Tests of BaseDALC body storage that run without a database. DocumentDalc exposes the protected
 * TransformBody pair, deletion and the table helpers, and it switches the external folder, S3 and
 * the default method through properties. The constructor puts four in-memory MemoryStorage objects
 * into a CommonServiceLocator locator, keyed by service type and an optional name, and BaseDALC
 * finds its S3, folder and link stores there. All storages write to the shared _log, so delete
 * tests can check the order in which the row and the body are removed. The static
 * BaseDALC.ExternalFolderContainer is cleared before and after each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Jalmevo.Shared.ConnectionScope;
using Jalmevo.Shared.Enums;
using Jalmevo.Shared.Extensions;
using RalleTro.WELTERIX.Common.DALC;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Подкласс BaseDALC, как его пишут вызывающие программы</summary>
    public class DocumentDalc : BaseDALC
    {
        public DocumentDalc()
        {
        }

        public DocumentDalc(IConnectionScope scope) : base(scope)
        {
        }

        /// <summary>
        /// Read by the overridden CanUseExternalFolder and CanUseS3; Default is what
        /// DefaultBodyStorageMethod returns, gzip unless a test sets another method.
        /// </summary>
        public bool ExternalFolder { get; set; }
        public bool S3 { get; set; }
        public BodyStorageMethod Default { get; set; } = BodyStorageMethod.CompressedGzip;
        /// <summary>
        /// GetStorageMethod reports this for any id, so delete tests can choose the stored method
        /// without a row.
        /// </summary>
        public BodyStorageMethod StoredMethod { get; set; }

        protected override bool CanUseExternalFolder => ExternalFolder;
        protected override bool CanUseS3 => S3;
        protected override BodyStorageMethod DefaultBodyStorageMethod => Default;

        /// <summary>
        /// Exposes the protected Connection; it throws InvalidOperationException when no scope
        /// exists.
        /// </summary>
        public SqlConnection OpenConnection => Connection;

        /// <summary>
        /// Returns the bytes to keep in the row and the method chosen; for external stores those
        /// bytes are the storage key, which the tests decode with Encoding.Default.
        /// </summary>
        public byte[] Write(byte[] body, out BodyStorageMethod method) => TransformBody(body, out method);

        public byte[] Read(byte[] body, BodyStorageMethod method) => TransformBody(body, method);

        /// <summary>
        /// The callback stands for the row delete; logging it lets tests check its order against
        /// the storage's DeleteBody entry.
        /// </summary>
        public void Delete(Guid id, List<string> log) => ProcessDeleteEntity(id, entityId => log.Add("row " + entityId));

        public override BodyStorageMethod GetStorageMethod(Guid id) => StoredMethod;

        /// <summary>
        /// This key is passed to DeleteBody, so for id X a deleted PackageImage body is logged as
        /// body PackageImage/key-X.
        /// </summary>
        protected override string GetExternalStorageIdentifier(Guid id) => "key-" + id;

        /// <summary>
        /// Calls the protected table helpers: two ints, a single Guid, a nullable Guid list holding
        /// a null, and a null int list.
        /// </summary>
        public static DataTable[] Tables() => new[]
        {
            CreateTableFromListOfInt(new[] { 1, 2 }),
            ConvertToListOfGuids(new[] { Guid.Empty }),
            ConvertToListOfGuids(new Guid?[] { null, Guid.Empty }),
            ConvertToListOfInts(null)
        };
    }

    /// <summary>BaseDALC без базы: способы хранения тел, внешние хранилища из локатора, удаление</summary>
    public class BodyStorageTests : IDisposable
    {
        /// <summary>
        /// In-memory store for both external interfaces. Keys are StorageItem/id, SetBody names
        /// entries "stored" plus the current count, and SetBody stores the body before it returns
        /// false when Fails is set.
        /// </summary>
        private class MemoryStorage : IS3Dalc, IExternalFolderDalc
        {
            public readonly Dictionary<string, byte[]> Bodies = new Dictionary<string, byte[]>();
            public readonly List<string> Log;
            public bool Fails;

            public MemoryStorage(List<string> log)
            {
                Log = log;
            }

            /// <summary>
            /// Reads by Guid use the plain Guid string as the key, without the StorageItem prefix.
            /// </summary>
            public byte[] GetBody(Guid id) => Bodies[id.ToString()];

            public byte[] GetBody(string id, StorageItem storageItem) => Bodies[storageItem + "/" + id];

            public bool SetBody(byte[] body, out string id, StorageItem storageItem) => SetBody(body, out id, storageItem, DateTime.Now);

            public bool SetBody(byte[] body, out string id, StorageItem storageItem, DateTime dateTime)
            {
                // The count is taken before the insert, so the first body gets the id stored0.
                id = "stored" + Bodies.Count;
                Bodies[storageItem + "/" + id] = body;
                return !Fails;
            }

            public void DeleteBody(string id, StorageItem storageItem)
            {
                Log.Add("body " + storageItem + "/" + id);
            }
        }

        /// <summary>
        /// Resolves instances from a dictionary keyed by type and name, with null for unnamed
        /// registrations; a pair that is not registered fails the dictionary lookup.
        /// </summary>
        private class Locator : ServiceLocatorImplBase
        {
            public readonly Dictionary<Tuple<Type, string>, object> Services = new Dictionary<Tuple<Type, string>, object>();

            protected override object DoGetInstance(Type serviceType, string key) => Services[Tuple.Create(serviceType, key)];

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => Enumerable.Empty<object>();
        }

        /// <summary>
        /// 100 repeats of 16 characters, 13 of them Cyrillic at two bytes each in UTF-8: 29 bytes
        /// per repeat, 2900 bytes in total, which is well over the 100-byte threshold and
        /// compresses well.
        /// </summary>
        private static readonly byte[] Body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Тело документа. ", 100)));

        private readonly List<string> _log = new List<string>();
        private readonly MemoryStorage _s3;
        private readonly MemoryStorage _folder;
        private readonly MemoryStorage _documentBodies;
        private readonly MemoryStorage _attachments;

        public BodyStorageTests()
        {
            _s3 = new MemoryStorage(_log);
            _folder = new MemoryStorage(_log);
            _documentBodies = new MemoryStorage(_log);
            _attachments = new MemoryStorage(_log);
            var locator = new Locator();
            locator.Services[Tuple.Create(typeof(IS3Dalc), (string)null)] = _s3;
            locator.Services[Tuple.Create(typeof(IExternalFolderDalc), (string)null)] = _folder;
            // The link methods resolve IDalc under the names DocumentFormatBodyLink and
            // AttachmentLink, as the link test shows.
            locator.Services[Tuple.Create(typeof(IDalc), "DocumentFormatBodyLink")] = _documentBodies;
            locator.Services[Tuple.Create(typeof(IDalc), "AttachmentLink")] = _attachments;
            // Installs the locator for the whole process; every test instance sets it again, so
            // BaseDALC sees the storages of the current test.
            ServiceLocator.SetLocatorProvider(() => locator);
            // Cleared so a value set by an earlier test does not carry over.
            BaseDALC.ExternalFolderContainer = null;
        }

        public void Dispose()
        {
            BaseDALC.ExternalFolderContainer = null;
        }

        [Fact]
        public void LargeBodyIsGzippedAndReadBack()
        {
            var dalc = new DalcFactory<DocumentDalc>().Create();
            dalc.UseCompression = true;
            // 2900 bytes exceed the 100-byte threshold, so the body is compressed with the default
            // gzip method.
            dalc.MinNonCompressedDatalength = 100;

            var stored = dalc.Write(Body, out var method);

            Assert.Equal(BodyStorageMethod.CompressedGzip, method);
            Assert.True(stored.IsGZipped());
            Assert.Equal(Body, dalc.Read(stored, method));
        }

        [Fact]
        public void ZipIsUsedWhereTheSubclassSays()
        {
            // Setting Default to CompressedZip switches the method chosen to zip.
            var dalc = new DocumentDalc { UseCompression = true, Default = BodyStorageMethod.CompressedZip };

            var stored = dalc.Write(Body, out var method);

            Assert.Equal(BodyStorageMethod.CompressedZip, method);
            Assert.True(stored.IsZipped());
            Assert.Equal(Body, dalc.Read(stored, method));
        }

        [Fact]
        public void SmallUncompressedOrArchivedBodiesStayRaw()
        {
            // A threshold equal to the body length keeps the body raw, so compression needs a
            // length above the threshold: 2900 is not above 2900.
            var compressing = new DocumentDalc { UseCompression = true, MinNonCompressedDatalength = Body.Length };
            var gzipped = Body.CompressGZip();

            // A raw result is the same array instance, not a copy.
            Assert.Same(Body, compressing.Write(Body, out var method));
            Assert.Equal(BodyStorageMethod.Raw, method);
            Assert.Same(gzipped, compressing.Write(gzipped, out method));
            Assert.Equal(BodyStorageMethod.Raw, method);
            Assert.Same(Body, new DocumentDalc().Write(Body, out method));
            Assert.Equal(BodyStorageMethod.Raw, method);
            // A null body gives null.
            Assert.Null(compressing.Write(null, out method));
            Assert.Equal(Body, compressing.Read(Body, BodyStorageMethod.Raw));
            // Bytes that are not compressed come back unchanged under a compressed method, so
            // reading does not fail on a method that does not match the bytes.
            Assert.Equal(Body, compressing.Read(Body, BodyStorageMethod.CompressedGzip));
            Assert.Equal(Body, compressing.Read(Body, BodyStorageMethod.CompressedZip));
        }

        [Fact]
        public void ExternalFolderGetsTheGzippedBodyAndReturnsItsKey()
        {
            // With both stores allowed, the folder takes the body; with compression on, it
            // receives a gzipped body and the row keeps only the key.
            var dalc = new DocumentDalc { ExternalFolder = true, S3 = true, UseCompression = true, StorageItem = StorageItem.Attachment };

            var key = dalc.Write(Body, out var method);

            Assert.Equal(BodyStorageMethod.ExternalFolderCompressedGzip, method);
            // The returned bytes are the storage id in Encoding.Default; the folder entry under
            // Attachment/id holds the gzipped body.
            Assert.True(_folder.Bodies["Attachment/" + Encoding.Default.GetString(key)].IsGZipped());
            Assert.Equal(Body, dalc.Read(key, method));

            // Without compression the same store is used, with the plain ExternalFolder method.
            dalc.UseCompression = false;
            key = dalc.Write(Body, out method);
            Assert.Equal(BodyStorageMethod.ExternalFolder, method);
            Assert.Equal(Body, dalc.Read(key, method));

            // A zipped body placed under a known key shows that reading with
            // ExternalFolderCompressedZip unzips the body after fetching it.
            _folder.Bodies["Attachment/zipped"] = Body.CompressZip();
            Assert.Equal(Body, dalc.Read(Encoding.Default.GetBytes("zipped"), BodyStorageMethod.ExternalFolderCompressedZip));
            // Folder writes leave the S3 store untouched.
            Assert.Empty(_s3.Bodies);
        }

        [Fact]
        public void S3GetsTheBodyAndReturnsItsKey()
        {
            // With only S3 allowed, the body is stored uncompressed even though UseCompression is
            // on, and the method is plain S3.
            var dalc = new DocumentDalc { S3 = true, UseCompression = true, StorageItem = StorageItem.DocumentBody };

            var key = dalc.Write(Body, out var method);

            Assert.Equal(BodyStorageMethod.S3, method);
            Assert.Equal(Body, _s3.Bodies["DocumentBody/" + Encoding.Default.GetString(key)]);
            Assert.Equal(Body, dalc.Read(key, method));
        }

        [Theory]
        [InlineData(true, false, BodyStorageMethod.CompressedGzip)]
        [InlineData(false, false, BodyStorageMethod.Raw)]
        [InlineData(false, true, BodyStorageMethod.Raw)]
        public void FailedExternalStoreKeepsTheBodyInline(bool compress, bool s3, BodyStorageMethod expected)
        {
            // Both stores report failure, so the body must stay in the row: gzipped when
            // compression is on, raw otherwise, whichever store was tried.
            _folder.Fails = _s3.Fails = true;
            var dalc = new DocumentDalc { ExternalFolder = !s3, S3 = s3, UseCompression = compress };

            var stored = dalc.Write(Body, out var method);

            Assert.Equal(expected, method);
            Assert.Equal(Body, dalc.Read(stored, method));
        }

        [Fact]
        public void LinksAreResolvedThroughTheNamedDalcs()
        {
            var documentId = Guid.NewGuid();
            var attachmentId = Guid.NewGuid();
            _documentBodies.Bodies[documentId.ToString()] = Encoding.UTF8.GetBytes("format body");
            _attachments.Bodies[attachmentId.ToString()] = Encoding.UTF8.GetBytes("attachment");
            var dalc = new DocumentDalc();

            // A link read takes the 16 bytes of a Guid and fetches that id from the named store.
            Assert.Equal("format body", Encoding.UTF8.GetString(dalc.Read(documentId.ToByteArray(), BodyStorageMethod.DocumentFormatBodyLink)));
            Assert.Equal("attachment", Encoding.UTF8.GetString(dalc.Read(attachmentId.ToByteArray(), BodyStorageMethod.AttachmentLink)));
        }

        [Theory]
        [InlineData(BodyStorageMethod.S3)]
        [InlineData(BodyStorageMethod.ExternalFolderCompressedZip)]
        public void DeleteRemovesTheRowThenTheExternalBody(BodyStorageMethod stored)
        {
            var id = Guid.NewGuid();
            // Both methods count as external, so delete also calls DeleteBody with the key the
            // subclass builds.
            var dalc = new DocumentDalc { StoredMethod = stored, StorageItem = StorageItem.PackageImage };

            dalc.Delete(id, _log);

            // The row comes first, then the body under PackageImage/key-<id>.
            Assert.Equal(new[] { "row " + id, "body PackageImage/key-" + id }, _log);
        }

        [Fact]
        public void DeleteOfAnInlineBodyRemovesTheRowOnly()
        {
            var id = Guid.NewGuid();

            new DocumentDalc { StoredMethod = BodyStorageMethod.CompressedGzip }.Delete(id, _log);

            // An inline gzip body has nothing outside the row to delete.
            Assert.Equal(new[] { "row " + id }, _log);
        }

        [Fact]
        public void ConnectionWithoutAnyScopeThrows()
        {
            // No scope is open and none was passed in, so Connection has nothing to return.
            Assert.Throws<InvalidOperationException>(() => new DocumentDalc().OpenConnection);
        }

        [Fact]
        public void TableParameterHelpersBuildTables()
        {
            var tables = DocumentDalc.Tables();

            // The int helper fills an id column, the nullable Guid helper writes null as DBNull,
            // and the null int list gives an empty table whose first column is named value.
            Assert.Equal(new object[] { 1, 2 }, tables[0].Rows.Cast<DataRow>().Select(r => r["id"]));
            Assert.Equal(typeof(Guid), tables[1].Columns["id"].DataType);
            Assert.Equal(new object[] { DBNull.Value, Guid.Empty }, tables[2].Rows.Cast<DataRow>().Select(r => r["id"]));
            Assert.Equal("value", tables[3].Columns[0].ColumnName);
            Assert.Equal(0, tables[3].Rows.Count);
        }
    }
}
