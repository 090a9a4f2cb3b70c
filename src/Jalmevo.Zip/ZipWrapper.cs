using System;
using System.IO;
using System.IO.Compression;

namespace Jalmevo.Zip
{
    /// <summary>
    /// Уровень сжатия zip-архива
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// Самое быстрое сжатие
        /// </summary>
        FASTEST
    }

    /// <summary>
    /// Фабрика zip-архивов в памяти
    /// </summary>
    public class ZipWrapper
    {
        /// <summary>
        /// Экземпляр фабрики
        /// </summary>
        public static readonly ZipWrapper F = new ZipWrapper();

        /// <summary>
        /// Создать пустой архив для записи
        /// </summary>
        public ZipFile Create()
        {
            return new ZipFile(new MemoryStream(), ZipArchiveMode.Create);
        }

        /// <summary>
        /// Открыть архив из байтов для чтения
        /// </summary>
        public ZipFile Create(byte[] data)
        {
            return new ZipFile(new MemoryStream(data, false), ZipArchiveMode.Read);
        }
    }

    /// <summary>
    /// Zip-архив в памяти
    /// </summary>
    public class ZipFile : IDisposable
    {
        private readonly MemoryStream _stream;
        private ZipArchive _archive;

        internal ZipFile(MemoryStream stream, ZipArchiveMode mode)
        {
            _stream = stream;
            _archive = new ZipArchive(stream, mode, true);
        }

        /// <summary>
        /// Уровень сжатия добавляемых файлов
        /// </summary>
        public CompressionLevel CompressionLevel { get; set; }

        /// <summary>
        /// Элемент архива по имени; null, если его нет
        /// </summary>
        public ZipEntry this[string entryName]
        {
            get
            {
                var entry = _archive.GetEntry(entryName);
                return entry == null ? null : new ZipEntry(entry);
            }
        }

        /// <summary>
        /// Добавить файл в архив
        /// </summary>
        public void AddFile(string entryName, byte[] data)
        {
            var entry = _archive.CreateEntry(entryName, System.IO.Compression.CompressionLevel.Fastest);
            using (var entryStream = entry.Open())
            {
                entryStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Завершить архив и получить его байты
        /// </summary>
        public byte[] SaveToBytes()
        {
            _archive.Dispose();
            _archive = null;
            return _stream.ToArray();
        }

        public void Dispose()
        {
            _archive?.Dispose();
            _stream.Dispose();
        }
    }

    /// <summary>
    /// Элемент zip-архива
    /// </summary>
    public class ZipEntry
    {
        private readonly ZipArchiveEntry _entry;

        internal ZipEntry(ZipArchiveEntry entry)
        {
            _entry = entry;
        }

        /// <summary>
        /// Распаковать содержимое элемента
        /// </summary>
        public byte[] ExtractToBytes()
        {
            using (var entryStream = _entry.Open())
            using (var result = new MemoryStream())
            {
                entryStream.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
