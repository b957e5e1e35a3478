using System;
using System.Windows.Controls;
using DeviceDataTransfer.Models;
using DeviceDataTransfer.ViewModels;

namespace DeviceDataTransfer.Views.Pages
{
    /// <summary>
    /// The connect page: it creates the ConnectViewModel, hands it ConnectContent, and gives it the
    /// phones already connected each time the page shows.
    /// </summary>
    public partial class ConnectPage : Page
    {
        public ConnectPage()
        {
            InitializeComponent();
            this.ViewModel = new ConnectViewModel();
            this.ViewModel.ConnectContent = this.ConnectContent;
            this.DataContext = this.ViewModel;
            this.Loaded += (sender, e) => this.ViewModel.OnDeviceListChanged(ConnectedDeviceList.GetInstance());
        }

        public ConnectViewModel ViewModel { get; private set; }

        /// <summary>
        /// A phone picked from the list of three or more, that is in neither slot, becomes the
        /// source.
        /// </summary>
        private void OnDeviceListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConnectedDeviceInfo device = (ConnectedDeviceInfo)this.DeviceList.SelectedItem;
            if (device != null && device != this.ViewModel.SourceDevice && device != this.ViewModel.DestinationDevice)
            {
                this.ViewModel.SourceDevice = device;
                this.ViewModel.ChangeSelectedDevice.Execute(null);
            }
        }
    }
}
