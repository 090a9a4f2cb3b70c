/*
 * Creates a Document table and two stored procedures, packs two UTF-8 text bodies with
 * DocumentDalc, and saves each one through the query executor with SaveDocument. It then reads
 * every row back with GetDocuments and prints each title, storage method, stored byte count and
 * unpacked text. Pack reports a BodyStorageMethod through its out parameter, and that value is
 * kept in the Method column next to the bytes. Unpack is later given the same method the body was
 * packed with. The table setup runs on the scope's connection before the executor is created, and
 * both use that one scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Jalmevo.Shared.ConnectionScope;
using Jalmevo.Shared.Enums;
using Jalmevo.Shared.QueryObjects;
using Jalmevo.Shared.QueryObjects.BE;
using Jalmevo.Shared.QueryObjects.Interfaces;
using RalleTro.WELTERIX.Common.DALC;

namespace Example
{
    /// <summary>DALC документов: тела сжимаются перед записью и восстанавливаются после чтения</summary>
    public class DocumentDalc : BaseDALC
    {
        public DocumentDalc()
        {
            UseCompression = true;
            MinNonCompressedDatalength = 64;
        }

        public byte[] Pack(byte[] body, out BodyStorageMethod method) => TransformBody(body, out method);

        public byte[] Unpack(byte[] body, BodyStorageMethod method) => TransformBody(body, method);
    }

    /// <summary>Сохранение документа</summary>
    public class SaveDocument : IDbQueryNoResultSet
    {
        public SaveDocument(Guid id, string title, byte[] body, BodyStorageMethod method)
        {
            // The names must match the procedure's parameters Id, Title, Body and Method, and the
            // enum goes out as its int value to fit the INT Method column.
            Parameters = new[]
            {
                new DbQueryParameter("@Id", SqlDbType.UniqueIdentifier, id),
                new DbQueryParameter("@Title", SqlDbType.NVarChar, title),
                new DbQueryParameter("@Body", SqlDbType.VarBinary, body),
                new DbQueryParameter("@Method", SqlDbType.Int, (int)method)
            };
        }

        public string Command => "dbo.SaveDocument";
        public IEnumerable<DbQueryParameter> Parameters { get; }

        public void OnCompleted(int recordsAffected) => Console.WriteLine("Saved ({0} row)", recordsAffected);
    }

    /// <summary>Чтение всех документов</summary>
    public class GetDocuments : IDbQuery
    {
        public string Command => "dbo.GetDocuments";
        public IEnumerable<DbQueryParameter> Parameters => null;
        /// <summary>
        /// OnCompleted fills this list in row order, which the procedure sorts by title. It is
        /// never cleared, so executing the same instance twice appends a second copy of every row.
        /// </summary>
        public List<(string Title, byte[] Body, BodyStorageMethod Method)> Documents { get; } = new List<(string, byte[], BodyStorageMethod)>();

        public void OnCompleted(IDbQueryExecutorResults results)
        {
            while (results.MoveNext())
            {
                Documents.Add(((string)results["Title"], (byte[])results["Body"], results["Method"].ToBodyStorageMethod()));
            }
        }
    }

    public static class Program
    {
        public static void Main()
        {
            using (var scope = new SimpleConnectionScope())
            {
                using (var command = scope.Connection.CreateCommand())
                {
                    // The script uses MariaDB syntax (CREATE OR REPLACE, LONGTEXT, LONGBLOB) and
                    // recreates the table and procedures on every run, so rows from earlier runs
                    // are gone. Id is CHAR(36), which holds a Guid in its 36-character text form.
                    command.CommandText = @"
CREATE OR REPLACE TABLE Document (Id CHAR(36) PRIMARY KEY, Title LONGTEXT, Body LONGBLOB, Method INT);
CREATE OR REPLACE PROCEDURE SaveDocument(IN Id CHAR(36), IN Title LONGTEXT, IN Body LONGBLOB, IN Method INT)
BEGIN
    INSERT INTO Document VALUES (Id, Title, Body, Method);
END;
CREATE OR REPLACE PROCEDURE GetDocuments()
BEGIN
    SELECT Title, Body, Method FROM Document ORDER BY Title;
END;";
                    command.ExecuteNonQuery();
                }

                var executor = QueryObjectExecutor.Factory.CreateSqlServerExecutor(scope);
                var dalc = new DocumentDalc();
                // The bodies are 180 bytes (a 36-character phrase five times) and 164 bytes (a
                // 41-character phrase four times), both above the 64 set in the constructor. The
                // printout shows "Invoice 1" before "Letter 2", each with its stored length beside
                // these original sizes.
                var documents = new Dictionary<string, string>
                {
                    { "Invoice 1", string.Concat(Enumerable.Repeat("Invoice line: 10 boxes, 25.00 each. ", 5)) },
                    { "Letter 2", string.Concat(Enumerable.Repeat("Dear customer, thank you for your order. ", 4)) }
                };
                foreach (var document in documents)
                {
                    var body = dalc.Pack(Encoding.UTF8.GetBytes(document.Value), out var method);
                    executor.Execute(new SaveDocument(Guid.NewGuid(), document.Key, body, method));
                }

                var query = new GetDocuments();
                executor.Execute(query);
                foreach (var document in query.Documents)
                {
                    Console.WriteLine("{0} [{1}, {2} bytes stored]: {3}", document.Title, document.Method, document.Body.Length,
                        Encoding.UTF8.GetString(dalc.Unpack(document.Body, document.Method)));
                }
            }
        }
    }
}
