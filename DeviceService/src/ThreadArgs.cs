/*
 * Carries the owning DeviceManager and its progress counters into a static progress poller running
 * on another thread.
 */
using System;

namespace DeviceService
{
    public class ThreadArgs : IDisposable
    {
        public DeviceManager pThis;
        public ValueType CurrentCount;
        public int TotalCount;
        protected virtual void Dispose(bool bFinalizing)
        {
        }
        public void Dispose() //实现
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
