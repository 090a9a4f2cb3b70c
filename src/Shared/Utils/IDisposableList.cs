using System;
using System.Collections.Generic;

namespace Jalmevo.Shared.Utils
{
    /// <summary>
    /// Список, освобождающий свои элементы при освобождении
    /// </summary>
    public interface IDisposableList<TDisposableItem> : IList<TDisposableItem>, IDisposable
        where TDisposableItem : class, IDisposable
    {
    }
}
