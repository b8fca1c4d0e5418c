using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace Evnevo.CSBridge.Utilities
{
    [ComVisible(false)]
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Captured when DoWork starts and cleared when it ends, so Abort targets the thread only
        /// while it runs the work, and not the pool thread that takes other work afterwards.
        /// </summary>
        private Thread _workerThread;

        public void Abort()
        {
            if (_workerThread != null)
            {
                _workerThread.Abort();
                _workerThread = null;
            }
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            _workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                // Stops the abort from leaving OnDoWork, and the run is reported as cancelled.
                Thread.ResetAbort();
            }
            finally
            {
                _workerThread = null;
            }
        }
    }
}
