using System;
using Jalmevo.Shared.QueryObjects.Interfaces;

namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Область подключения к БД: поставщик открытого подключения</summary>
    public interface IConnectionScope : ISqlConnectionProvider, IDisposable
    {
    }
}
