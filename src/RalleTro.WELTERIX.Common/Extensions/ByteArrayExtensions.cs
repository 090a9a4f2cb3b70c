/*
 * Byte-array helpers that recognise archive formats by their leading signature bytes, compress and
 * decompress with gzip and single-entry zip, and turn 16 bytes into a Guid. BaseDALC relies on the
 * signature checks to decide whether stored bodies need decompressing and to avoid compressing
 * data that is already an archive. The zip helpers always use one entry named "file", so
 * DecompressZip reads back only archives that contain such an entry. The ZIP64 checks read fixed
 * offsets and expect the array to be long enough.
 */
namespace Jalmevo.Shared.Extensions
{
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    using Jalmevo.Shared.Enums;
    using Jalmevo.Zip;
    using CompressionLevel = Jalmevo.Zip.CompressionLevel;

    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Entry name written by CompressZip and looked up by DecompressZip. Changing it would stop
        /// DecompressZip from finding entries in bodies already stored.
        /// </summary>
        private const string DefaultZipFileEntryName = "file";

        /// <summary>
        /// Offsets and widths read by ContainsFullZip64Header: 4 bytes at 14 and 8 bytes each at 38
        /// and 46, so the array must hold at least 54 bytes.
        /// </summary>
        private const int PositionOfNameLength = 14;
        private const int SizeOfNameLengthInBytes = 4;
        private const int PositionOfCompessedSizeInCentralDirectory = 38;
        private const int PositionOfUncompessedSizeInCentralDirectory = 46;
        private const int SizeOfCompressedSizeInBytes = 8;

        /// <summary>
        /// Leading signatures compared by CheckMagicNumber. An array shorter than a signature never
        /// matches it.
        /// </summary>
        private static readonly byte[] HeaderGZipBytes = new byte[] { 0x1f, 0x8b };
        private static readonly byte[] HeaderZipBytes = new byte[] { 0x50, 0x4b, 0x03, 0x04 };
        private static readonly byte[] HeaderRarBytes = new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1a, 0x07, 0x00 };

        /// <summary>
        /// Проверяет содержится ли в данных результат сжатия GZIP
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static bool IsGZipped(this byte[] array)
        {
            // Beyond the two signature bytes, a third byte must exist and be non-zero, so the
            // two-byte array {0x1f, 0x8b} alone is not treated as gzip.
            return CheckMagicNumber(array, HeaderGZipBytes) && array.Length > 2 && array[2] != 0;
        }

        /// <summary>
        /// Проверяет содержится ли в данных результат сжатия ZIP
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static bool IsZipped(this byte[] array)
        {
            // Matches only the first four bytes; the rest of the archive is not validated.
            return CheckMagicNumber(array, HeaderZipBytes);
        }

        /// <summary>
        /// Проверяет содержится ли в данных результат сжатия ZIP64
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static bool IsZip64(this byte[] array)
        {
            // Reads bytes 18 to 25 and requires every one to be 0xff. Arrays shorter than 26 bytes
            // throw IndexOutOfRangeException, and there is no null or signature check.
            const int zip64Start = 18;
            const int zip64Length = 8;

            for (int i = zip64Start; i < zip64Start + zip64Length; i++)
            {
                if (array[i] != 0xff)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Проверяет содержится ли в данных результат сжатия ZIP64
        /// (в том числе проверяет правильность содержимого)
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static bool ContainsFullZip64Header(this byte[] array)
        {
            // Stops scanning as soon as one of the four name-length bytes is non-zero.
            bool nameLengthFieldBytesAreNonZero = false;
            for (int i = 0; !nameLengthFieldBytesAreNonZero && i < SizeOfNameLengthInBytes; i++)
            {
                if (array[PositionOfNameLength + i] != 0)
                {
                    nameLengthFieldBytesAreNonZero = true;
                }
            }

            bool compressedSizeBytesAreNonZero = false;
            bool uncompressedSizeBytesAreNonZero = false;
            // Both 8-byte fields are scanned in the same pass, and each needs only one non-zero
            // byte.
            for (int i = 0; i < SizeOfCompressedSizeInBytes; i++)
            {
                if (array[PositionOfCompessedSizeInCentralDirectory + i] != 0)
                {
                    compressedSizeBytesAreNonZero = true;
                }

                if (array[PositionOfUncompessedSizeInCentralDirectory + i] != 0)
                {
                    uncompressedSizeBytesAreNonZero = true;
                }
            }

            // True only when all three fields contain some non-zero byte. For example, an all-zero
            // name length alone makes it false.
            return nameLengthFieldBytesAreNonZero && compressedSizeBytesAreNonZero && uncompressedSizeBytesAreNonZero;
        }

        public static bool IsRarArchive(this byte[] array)
        {
            return CheckMagicNumber(array, HeaderRarBytes);
        }

        /// <summary>
        /// Checks gzip, RAR and zip in that order. BaseDALC uses this to skip compressing data
        /// twice.
        /// </summary>
        public static bool IsArchive(this byte[] array)
        {
            return IsGZipped(array) || IsRarArchive(array) || IsZipped(array);
        }

        public static bool CheckMagicNumber(byte[] array, byte[] number)
        {
            // Null or too-short input returns false instead of throwing, which lets the Is* checks
            // run on any stored body.
            if (array == null || array.Length < number.Length)
            {
                return false;
            }

            // Compares only the prefix; bytes after the signature are ignored.
            for (int i = 0; i < number.Length; i++)
            {
                if (array[i] != number[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static byte[] CompressGZip(this byte[] array)
        {
            using (var mstream = new MemoryStream())
            {
                using (var gzip = new GZipStream(mstream, CompressionMode.Compress))
                {
                    gzip.Write(array, 0, array.Length);

                    // needed here because gzip.Dispose() is called later at the end of using and we anticipate it
                    gzip.Close();
                    // MemoryStream.ToArray still returns the contents after the gzip stream has
                    // closed it, so the buffer is read only after the gzip footer is written.
                    return mstream.ToArray();
                }
            }
        }

        public static byte[] CompressZip(this byte[] array)
        {
            using (var zipFile = ZipWrapper.F.Create())
            {
                // Favours speed over ratio, and the archive holds exactly one entry named "file".
                zipFile.CompressionLevel = CompressionLevel.FASTEST;
                zipFile.AddFile(DefaultZipFileEntryName, array);
                return zipFile.SaveToBytes();
            }
        }

        public static byte[] DecompressGZip(this byte[] array)
        {
            using (var sourceStream = new MemoryStream(array))
            {
                using (var resultStream = new MemoryStream())
                {
                    using (var gzip = new GZipStream(sourceStream, CompressionMode.Decompress))
                    {
                        gzip.CopyTo(resultStream);

                        // needed here because gzip.Dispose() is called later at the end of using and we anticipate it
                        gzip.Close();
                        // Closing the gzip stream closes only sourceStream, so resultStream is
                        // still open here.
                        return resultStream.ToArray();
                    }
                }
            }
        }

        public static byte[] DecompressZip(this byte[] array)
        {
            using (var zipFile = ZipWrapper.F.Create(array))
            {
                var zipItem = zipFile[DefaultZipFileEntryName];
                // Returns null rather than throwing when the archive has no "file" entry, for
                // example a zip whose entries have other names.
                return zipItem == null ? null : zipItem.ExtractToBytes();
            }
        }

        public static System.Guid? ToGuid(this byte[] array)
        {
            // Any length other than 16 gives null, and a null array throws NullReferenceException.
            return array.Length == 16 ? (System.Guid?)(new System.Guid(array)) : null;
        }
    }
}
