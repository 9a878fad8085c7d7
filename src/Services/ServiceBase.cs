using System;
using SelroRix.Automation.Common;

namespace SelroRix.Automation.Framework.Services
{
    /// <summary>
    /// Base class of the services resolved from the automation container
    /// </summary>
    public abstract class ServiceBase
    {
        protected readonly IServiceProvider m_provider;

        protected ServiceBase(IServiceProvider provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// Resolves through the provider passed at construction; the base keeps no cache of its
        /// own.
        /// </summary>
        public T GetService<T>()
        {
            return m_provider.GetService<T>();
        }
    }
}
