using System;

namespace SelroRix.Automation.Common
{
    /// <summary>
    /// Typed helpers over <see cref="IServiceProvider"/>
    /// </summary>
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider provider)
        {
            return (T)provider.GetService(typeof(T));
        }
    }
}
