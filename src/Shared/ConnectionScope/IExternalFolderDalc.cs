namespace Jalmevo.Shared.ConnectionScope
{
    /// <summary>
    /// Хранилище тел во внешней папке
    /// </summary>
    public interface IExternalFolderDalc : IExternalStorageDalc
    {
    }
}
