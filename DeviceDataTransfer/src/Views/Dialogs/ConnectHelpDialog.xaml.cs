using System;
using System.Windows;

namespace DeviceDataTransfer.Views.Dialogs
{
    public partial class ConnectHelpDialog : Window
    {
        /// <summary>
        /// Builds the window from its markup; no state or handlers are set here.
        /// </summary>
        public ConnectHelpDialog()
        {
            InitializeComponent();
        }
    }
}
