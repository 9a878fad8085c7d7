/*
 * Abstract factory for reports, one per output path, with a dispose pattern whose flag is set on
 * the first call.
 */
using SelroRix.Automation.Framework.Reports;
using System;

namespace SelroRix.Automation.Framework.Services
{
    public abstract class ReportService : ServiceBase, IDisposable
    {
        protected ReportService(IServiceProvider provider) : base(provider)
        {
         
        }

        public abstract IReport CreateReport(string outputPath);

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call changes state; any later call finds the flag already set and
            // does nothing.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
