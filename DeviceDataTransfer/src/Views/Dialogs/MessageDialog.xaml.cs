using System;
using System.Windows;

namespace DeviceDataTransfer.Views.Dialogs
{
    /// <summary>
    /// Which buttons a message shows: OK; OK and Cancel; or none (only the window's close).
    /// </summary>
    public enum MessageDialogType
    {
        InformationWithOKTemplate,
        QuestionWithOKCancelTemplate,
        None
    }

    public enum MessageDialogResult
    {
        OK,
        Cancel
    }

    public partial class MessageDialog : Window
    {
        private MessageDialogResult result = MessageDialogResult.Cancel;

        public MessageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the message over its owner until the user answers; closing it any other way
        /// than OK gives Cancel.
        /// </summary>
        public static MessageDialogResult ShowMessage(string text, Window owner, MessageDialogType type)
        {
            MessageDialog dialog = new MessageDialog();
            dialog.Owner = owner;
            dialog.MessageText.Text = text;
            dialog.OKButton.Visibility = type == MessageDialogType.None ? Visibility.Collapsed : Visibility.Visible;
            dialog.CancelButton.Visibility = type == MessageDialogType.QuestionWithOKCancelTemplate ? Visibility.Visible : Visibility.Collapsed;
            dialog.ShowDialog();
            return dialog.result;
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.result = MessageDialogResult.OK;
            this.Close();
        }
    }
}
