using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeviceDataTransfer.Helpers;
using DeviceDataTransfer.Models;
using DeviceDataTransfer.ViewModels;
using DeviceService;

namespace DeviceDataTransfer.Views.Pages
{
    /// <summary>
    /// Moves the selected data of the connect page's source into its destination: a backup of the
    /// source under the temp path, restored into the destination, then the selected medias.
    /// </summary>
    public partial class TransferPage : Page
    {
        public TransferPage()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The pair and its selection come from the connect page's view model, reached through
            // the main window, so this page only works inside MainWindow.
            ConnectViewModel model = ((MainWindow)Application.Current.MainWindow).ConnectPage.ViewModel;
            ConnectedDeviceInfo source = model.SourceDevice;
            ConnectedDeviceInfo destination = model.DestinationDevice;
            DeviceDataTree tree = source.DeviceDataTree;
            // 0 backs up everything, so a selection whose leaves name no flags skips the backup.
            UInt32 options = tree.Root.IsSelected ? BackupOptions.BACKUP_SELECT_ALL : tree.GetSelectedOptions();
            bool backup = tree.Root.IsSelected || options != 0;
            // Every leaf name in LeafMedias must exist in the tree, because the FindChildByName
            // result is read without a null check.
            List<MediaKind> medias = DeviceDataTree.LeafMedias.Where(l => tree.FindChildByName(l.Key).IsSelected).Select(l => l.Value).ToList();
            this.PairText.Text = source.DeviceName + "  =>  " + destination.DeviceName;
            this.StateText.Text = LanguageHelper.GetInstance().GetString("transfer_running");
            // The work runs off the UI thread and uses only captured locals. The UI is updated
            // only in the continuation.
            Task<string> transfer = Task.Factory.StartNew(() =>
            {
                // With nothing selected, the run ends before any folder or phone is touched.
                if (!backup && medias.Count == 0)
                {
                    return "transfer_nothing";
                }
                // Backup and restore share this folder. The backup writes under path\sourceUUID,
                // and the restore reads from there.
                string path = Path.Combine(Path.GetTempPath(), "DeviceDataTransfer");
                if (backup && !source.Manager.BackupPhoneData(path, options, source.UUID))
                {
                    return "transfer_backupfailed";
                }
                // Each step runs only after the one before it succeeds. The first failure ends the
                // run with its own message key.
                if (backup && !destination.Manager.RecoreryPhoneData(path, source.UUID, destination.UUID, "", 0))
                {
                    return "transfer_restorefailed";
                }
                foreach (MediaKind kind in medias)
                {
                    if (!destination.Manager.RecoveryMedias(source.Manager, kind))
                    {
                        return "transfer_restorefailed";
                    }
                }
                return "transfer_finished";
            });
            // The continuation runs however the task ends, and it moves its UI updates onto the
            // dispatcher.
            transfer.ContinueWith(t => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (t.IsFaulted)
                {
                    LogHelper.WriteLog(t.Exception.Message, t.Exception);
                }
                // t.Result is read only when the task has not faulted, because reading it from a
                // faulted task would throw again.
                this.StateText.Text = LanguageHelper.GetInstance().GetString(t.IsFaulted ? "transfer_failed" : t.Result);
                this.Progress.IsIndeterminate = false;
                this.Progress.Value = this.Progress.Maximum;
                this.DoneButton.IsEnabled = true;
            }));
        }

        private void OnDoneClick(object sender, RoutedEventArgs e)
        {
            // Returns to the page that navigated here, which is expected to be the connect page.
            this.NavigationService.GoBack();
        }
    }
}
