using System;
using System.Windows;
using DeviceDataTransfer.Helpers;

namespace DeviceDataTransfer.Views.Dialogs
{
    /// <summary>
    /// Shown when the licence check refuses: the user registers a licence email and code here.
    /// </summary>
    public partial class RegisterDialog : Window
    {
        public RegisterDialog()
        {
            InitializeComponent();
        }

        private void OnRegisterClick(object sender, RoutedEventArgs e)
        {
            if (UserHelper.GetInstance().Register(this.EmailBox.Text.Trim(), this.CodeBox.Text.Trim()))
            {
                this.Close();
                return;
            }
            this.ResultText.Text = LanguageHelper.GetInstance().GetString("dialog_register_refused");
        }
    }
}
