using System;
using System.Windows;

namespace DeviceDataTransfer.Helpers
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action now on the UI thread, or queues it there from any other thread.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
        }
    }
}
