// Stand-in for CommonServiceLocator 1.x's namespace Microsoft.Practices.ServiceLocation:
// hands on to CommonServiceLocator 2.0.5, whose provider the callers set
// with CommonServiceLocator.ServiceLocator.SetLocatorProvider.
namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>Текущий локатор сервисов</summary>
    public static class ServiceLocator
    {
        /// <summary>Локатор, заданный вызывающей стороной</summary>
        public static CommonServiceLocator.IServiceLocator Current
        {
            get { return CommonServiceLocator.ServiceLocator.Current; }
        }
    }
}
