/*
 * Tests for the byte-array extensions that gzip and zip data, recognise archive formats by their
 * leading bytes, and turn 16 bytes into a Guid. The zip round trip and the missing-entry case go
 * through the ZipWrapper in-memory archive.
 */
using System;
using System.Linq;
using System.Text;
using Jalmevo.Shared.Extensions;
using Jalmevo.Zip;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Сжатие и распознавание архивов</summary>
    public class CompressionTests
    {
        /// <summary>
        /// 200 repeats of 29 UTF-8 bytes, 5800 bytes in all, so both compressors produce output
        /// shorter than the input.
        /// </summary>
        private static readonly byte[] Data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Тело документа. ", 200)));

        [Fact]
        public void GzipAndZipRoundTrip()
        {
            var gzipped = Data.CompressGZip();
            Assert.True(gzipped.IsGZipped());
            Assert.True(gzipped.Length < Data.Length);
            Assert.Equal(Data, gzipped.DecompressGZip());

            var zipped = Data.CompressZip();
            Assert.True(zipped.IsZipped());
            Assert.True(zipped.Length < Data.Length);
            Assert.Equal(Data, zipped.DecompressZip());
        }

        [Fact]
        public void ZipWithoutTheFileEntryDecompressesToNull()
        {
            byte[] zipped;
            using (var zipFile = ZipWrapper.F.Create())
            {
                // The archive holds only an entry named other, so DecompressZip does not find the
                // entry it reads and returns null instead of throwing.
                zipFile.AddFile("other", Data);
                zipped = zipFile.SaveToBytes();
            }

            Assert.Null(zipped.DecompressZip());
        }

        [Fact]
        public void DetectorsTellWhatTheBytesAre()
        {
            var rar = new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1a, 0x07, 0x00, 0x01 };
            var gzipped = Data.CompressGZip();
            var zipped = Data.CompressZip();

            Assert.False(Data.IsGZipped());
            // This three-byte array is not reported as gzip, even with those two leading bytes.
            Assert.False(new byte[] { 0x1f, 0x8b, 0x00 }.IsGZipped());
            Assert.False(gzipped.IsZipped());
            Assert.True(rar.IsRarArchive());
            Assert.False(zipped.IsRarArchive());
            Assert.True(rar.IsArchive() && gzipped.IsArchive() && zipped.IsArchive());
            Assert.False(Data.IsArchive());
            // Null and empty input report no match instead of throwing.
            Assert.False(ByteArrayExtensions.CheckMagicNumber(null, new byte[] { 1 }));
            Assert.False(ByteArrayExtensions.CheckMagicNumber(new byte[0], new byte[] { 1 }));
        }

        [Fact]
        public void Zip64HeadersAreRecognised()
        {
            var zip64 = new byte[64];
            // Bytes 18 to 25 set to 0xff are enough for IsZip64 here; a normal archive from
            // CompressZip does not have them.
            for (var i = 18; i < 26; i++)
            {
                zip64[i] = 0xff;
            }
            Assert.True(zip64.IsZip64());
            Assert.False(Data.CompressZip().IsZip64());

            // ContainsFullZip64Header becomes true only once bytes 15, 40 and 53 are all set; with
            // 15 and 40 alone it is still false.
            Assert.False(zip64.ContainsFullZip64Header());
            zip64[15] = 1;
            zip64[40] = 1;
            Assert.False(zip64.ContainsFullZip64Header());
            zip64[53] = 1;
            Assert.True(zip64.ContainsFullZip64Header());
        }

        [Fact]
        public void SixteenBytesAreAGuid()
        {
            var id = Guid.NewGuid();
            Assert.Equal(id, id.ToByteArray().ToGuid());
            // Fewer than 16 bytes give null instead of an exception.
            Assert.Null(new byte[15].ToGuid());
        }
    }
}
