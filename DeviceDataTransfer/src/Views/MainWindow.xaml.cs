using System;
using System.Windows;
using System.Windows.Input;
using DeviceDataTransfer.Views.Pages;

namespace DeviceDataTransfer.Views
{
    /// <summary>
    /// Shows the pages, starting with the connect page, and goes to the page that
    /// NavigationCommands.GoToPage names in its parameter.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.ConnectPage = new ConnectPage();
            this.PageFrame.Navigate(this.ConnectPage);
        }

        public ConnectPage ConnectPage { get; private set; }

        private void OnGoToPage(object sender, ExecutedRoutedEventArgs e)
        {
            this.PageFrame.Navigate(new Uri((string)e.Parameter, UriKind.Relative));
        }
    }
}
