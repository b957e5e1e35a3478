using System;
using System.ComponentModel;
using System.Windows;

namespace DeviceDataTransfer.Views.Dialogs
{
    /// <summary>
    /// Names the phones that wait to be unlocked or to trust this computer. It stays open, beside
    /// the main window, while any does, and closing it only hides it until the next change.
    /// </summary>
    public partial class TrustDialog : Window
    {
        public TrustDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null name: that side needs nothing. With both null the dialog hides.
        /// </summary>
        public void ShowTrustDialog(string source, string destination)
        {
            this.SourceText.Text = source ?? "";
            this.DestinationText.Text = destination ?? "";
            if (source == null && destination == null)
            {
                this.Hide();
            }
            else
            {
                this.Show();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
