namespace Jalmevo.Shared.ConnectionScope
{
    /// <summary>
    /// Хранилище тел в объектах AWS S3
    /// </summary>
    public interface IS3Dalc : IExternalStorageDalc
    {
    }
}
