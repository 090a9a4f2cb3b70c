namespace Jalmevo.Shared.Enums
{
    /// <summary>
    /// Тип хранимого объекта во внешнем хранилище
    /// </summary>
    public enum StorageItem
    {
        /// <summary>
        /// Изображение документа
        /// </summary>
        PackageImage = 1,

        /// <summary>
        /// Тело документа
        /// </summary>
        DocumentBody = 2,
        
        /// <summary>
        /// Данные импорта
        /// </summary>
        ImportItem = 3,

        /// <summary>
        /// Вложение документа
        /// </summary>
        Attachment = 4,

        /// <summary>
        /// Вложение документа из пакета
        /// </summary>
        PackageAttachment = 5
    }
}
