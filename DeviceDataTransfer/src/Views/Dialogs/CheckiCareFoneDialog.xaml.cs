using System;
using System.Windows;

namespace DeviceDataTransfer.Views.Dialogs
{
    /// <summary>
    /// Asks the user to install and open the helper app that photos need on the destination phone,
    /// while a worker polls the phone. It closes itself once the worker finds the app ready.
    /// </summary>
    public partial class CheckiCareFoneDialog : Window
    {
        private volatile bool isicarefoneok = false;
        private volatile bool isvisible = true;

        public CheckiCareFoneDialog()
        {
            InitializeComponent();
            this.Closed += (sender, e) => this.isvisible = false;
        }

        /// <summary>
        /// Set from the polling worker; turning true closes the dialog.
        /// </summary>
        public bool IsiCareFoneOk
        {
            get { return this.isicarefoneok; }
            set
            {
                this.isicarefoneok = value;
                if (value)
                {
                    this.Dispatcher.BeginInvoke(new Action(this.Close));
                }
            }
        }

        /// <summary>
        /// True until the dialog closes, so that the worker, which may start polling before the
        /// dialog shows, stops once the user closes it. Unlike the Window's own IsVisible, it may
        /// be read on any thread.
        /// </summary>
        public new bool IsVisible
        {
            get { return this.isvisible; }
        }
    }
}
