/*
 * Drives the connect page of a two-phone transfer: it keeps a source slot and a destination slot
 * filled from the shared connected-device list, tracks each slot's connection state, and gates the
 * move to data selection and then to the transfer page. OnDeviceListChanged takes a fresh device
 * list under a static lock, looks both slots up again by UUID and fills any empty slot, then
 * schedules UpdatePreparedDeviceCollection on the UI thread. The device setters and the view
 * model's own PropertyChanged handler pass notifications on, so a status change reaches the trust
 * dialog. SelectDataCommand builds the source data tree and hooks its root, so selection changes
 * refresh the capacity pie and size texts, and BeginTransferCommand runs a fixed chain of checks
 * before it navigates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using System.Text;
using DeviceDataTransfer.Models;
using Peldabex.UI.Presentation;
using DeviceService;
using System.Threading;
using System.Windows.Threading;
using DeviceDataTransfer.Helpers;
using DeviceDataTransfer.Views.Dialogs;
using System.Windows;
using DeviceDataTransfer.Views.UserControls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Reflection;
using DeviceDataTransfer.Views.Pages;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Automation;
using System.Windows.Media.Effects;
using System.ServiceProcess;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Data.OleDb;
using WebLogWrapper;

namespace DeviceDataTransfer.ViewModels
{
    /// <summary>
    /// Bound by the connect page. Every command getter returns a new RelayCommand on each read, but
    /// all of those commands share this instance's fields, such as ChangeDeviceTask and the
    /// connect-failed flags.
    /// </summary>
    public class ConnectViewModel : ViewModelBase
    {
        /// <summary>
        /// Created with the view model and exposed through CheckiCloudDialog. The iCloud checks in
        /// BeginTransferCommand open their own new CheckiCloudOpenDialog windows instead of this
        /// one.
        /// </summary>
        private CheckiCloudOpenDialog checkiclouddialog = new CheckiCloudOpenDialog();
        /// <summary>
        /// Subscribes to the singleton device list first, so AllDeviceList stays null until the
        /// first DeviceListChangedEvent arrives. The view model also listens to its own
        /// PropertyChanged, which is how status notifications reach OnConnectViewModelChanged.
        /// </summary>
        public ConnectViewModel()
            : base()
        {
            ConnectedDeviceList.GetInstance().DeviceListChangedEvent += new ConnectedDeviceList.DeviceListChangedHandler(this.OnDeviceListChanged);
            this.prepareddevicecollection = new List<ConnectedDeviceInfo>();
            this.PropertyChanged += new PropertyChangedEventHandler(this.OnConnectViewModelChanged);
            // Storyboards are looked up by key in the application resources. TryFindResource
            // yields null for a missing key, and ChangeDeviceCommand would then fail when it calls
            // Begin.
            this.ChangeDeviceDestinationDeviceEntryCanvasStoryBoard = (Storyboard)Application.Current.TryFindResource("ChangeDeviceDestinationDeviceEntryCanvasStoryBoard");
            this.ChangeDeviceDestinationDeviceExitCanvasStoryBoard = (Storyboard)Application.Current.TryFindResource("ChangeDeviceDestinationDeviceExitCanvasStoryBoard");
            this.ChangeDeviceSourceDeviceContentEntryStoryBoard = (Storyboard)Application.Current.TryFindResource("ChangeDeviceSourceDeviceContentEntryStoryBoard");
            this.ChangeDeviceSourceDeviceContentExitStoryBoard = (Storyboard)Application.Current.TryFindResource("ChangeDeviceSourceDeviceContentExitStoryBoard");
        }

        /// <summary>
        /// Entry and exit storyboards for the swap animation. ChangeDeviceCommand plays the entry
        /// pair on each device's MobileCanvas before the swap and the exit pair after it.
        /// </summary>
        public Storyboard ChangeDeviceSourceDeviceContentEntryStoryBoard;
        public Storyboard ChangeDeviceSourceDeviceContentExitStoryBoard;
        public Storyboard ChangeDeviceDestinationDeviceEntryCanvasStoryBoard;
        public Storyboard ChangeDeviceDestinationDeviceExitCanvasStoryBoard;

        public Brush SourceDeviceSelectedPathBrush;

        ///////============================================ PreParedDeviceCollection
        private static readonly object prepareddevicecollectionlock = new object();
        /// <summary>
        /// Snapshot returned by ConnectedDeviceList.QueryAll on the last list change. It is null
        /// until the first change event, and HasMoreThanThreeDevices,
        /// UpdatePreparedDeviceCollection and the transfer report read it.
        /// </summary>
        private List<ConnectedDeviceInfo> AllDeviceList;

        /// <summary>
        /// Replaced as a whole rather than edited in place, so a binding that already holds the old
        /// list keeps an unchanging copy. PreParedDeviceCollection exposes it.
        /// </summary>
        private List<ConnectedDeviceInfo> prepareddevicecollection;
        public List<ConnectedDeviceInfo> PreParedDeviceCollection
        {
            get { return this.prepareddevicecollection; }
        }
        public bool HasMoreThanThreeDevices
        {
            get
            {
                // True at three or more devices: three connected phones give true, two give false.
                if (this.AllDeviceList.Count >= 3)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Copies AllDeviceList into a new list under the shared lock, announces the change, then
        /// assigns back the slot devices it captured on entry. Assigning the same object to
        /// SourceDevice still raises that setter's full set of notifications, because it raises
        /// outside its change check; DestinationDevice raises only on a real change.
        /// OnDeviceListChanged calls this through the UI dispatcher, and it always returns true.
        /// </summary>
        private bool UpdatePreparedDeviceCollection()
        {
            lock (prepareddevicecollectionlock)
            {
                ConnectedDeviceInfo device1 = this.SourceDevice;
                ConnectedDeviceInfo device2 = this.DestinationDevice;

                List<ConnectedDeviceInfo> devicecollection = new List<ConnectedDeviceInfo>();
                foreach (var item in this.AllDeviceList)
                {
                    devicecollection.Add(item);
                }
                this.prepareddevicecollection = devicecollection;
                this.RaisePropertyChanged("PreParedDeviceCollection");
                this.RaisePropertyChanged("HasMoreThanThreeDevices");
                this.SourceDevice = device1;
                this.DestinationDevice = device2;
            }
            // Runs after the lock is released, so each device's Update does not hold up
            // OnDeviceListChanged or a swap that is waiting for the lock.
            foreach (var item in this.prepareddevicecollection)
            {
                item.Update();
            }

            return true;
        }

        public RelayCommand ChangeSourceDeviceCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {

                    }
                );
            }
        }

        

        ///////============================================ SourceDevice
        private ConnectedDeviceInfo sourcedevice;
        /// <summary>
        /// On a real change the old device's IsSelected is cleared before the new one's is set, and
        /// the connect-failed flag is reset so the new phone starts from its own status. The
        /// notifications below are raised on every assignment, changed or not. They include
        /// SourceDeviceStatus, which OnConnectViewModelChanged turns into a trust dialog update.
        /// </summary>
        public ConnectedDeviceInfo SourceDevice
        {
            get
            {
                return this.sourcedevice;
            }
            set
            {
                if (this.sourcedevice != value)
                {
                    this.IsSourceDeviceConnectFailed = false;
                    if (this.sourcedevice != null)
                    {
                        this.sourcedevice.IsSelected = false;
                    }
                    this.sourcedevice = value;
                    if (this.sourcedevice != null)
                    {
                        this.sourcedevice.IsSelected = true;
                    }
                }
                this.RaisePropertyChanged("SourceDevice");
                this.RaisePropertyChanged("SourceDeviceDataTreeList");
                this.RaisePropertyChanged("SourceDeviceDataTree");
                this.RaisePropertyChanged("SourceDeviceStatus");
                this.RaisePropertyChanged("PageStatus");
                this.RaisePropertyChanged("IsSelectDataButtonEnable");
                this.RaisePropertyChanged("IsChangeDeviceButtonEnable");

            }
        }

        private DispatcherTimer sourcedevicestatustimer = null;
        /// <summary>
        /// Created on first use, once per view model. The tick counter is a local captured by the
        /// handler, so it survives stops and restarts and goes back to 1 on each stop. While the
        /// source reports NeedUnLock or NeedTrust, progress grows by 1 per tick and holds at 50:
        /// tick 30 gives 30, tick 60 still gives 50. The timer stops when the slot empties, when
        /// the user marks the connection failed, or when the status leaves those two states.
        /// </summary>
        private DispatcherTimer SourceDeviceStatusTimer
        {
            get
            {
                if (this.sourcedevicestatustimer == null)
                {
                    int ticksecond = 1;
                    this.sourcedevicestatustimer = new DispatcherTimer();
                    // One tick per second, twice the destination timer's period, so the source bar
                    // needs 50 seconds to reach its cap against 25 for the destination.
                    this.sourcedevicestatustimer.Interval = TimeSpan.FromMilliseconds(1000);
                    this.sourcedevicestatustimer.Tick += delegate(object sender, EventArgs arg)
                    {
                        if (this.SourceDevice == null)
                        {
                            ticksecond = 1;
                            this.sourcedevicestatustimer.Stop();
                            return;
                        }
                        if (IsSourceDeviceConnectFailed)
                        {
                            ticksecond = 1;
                            this.sourcedevicestatustimer.Stop();
                            return;
                        }
                        if (this.SourceDevice.Status == ConnectedDeviceStatus.NeedUnLock || this.SourceDevice.Status == ConnectedDeviceStatus.NeedTrust)
                        {
                            if (ticksecond <= 50)
                            {
                                this.SourceDeviceConnectingProgress = ticksecond;
                            }
                            else
                            {
                                this.SourceDeviceConnectingProgress = 50;
                            }
                            ticksecond++;
                        }
                        else
                        {
                            ticksecond = 1;
                            this.sourcedevicestatustimer.Stop();
                        }
                    };
                }

                return this.sourcedevicestatustimer;
            }
        }

        private double sourcedeviceconnectingprogress;
        public double SourceDeviceConnectingProgress
        {
            get
            {
                return this.sourcedeviceconnectingprogress;
            }
            set
            {
                // Exact double comparison, so setting the same value again raises nothing.
                if (this.sourcedeviceconnectingprogress != value)
                {
                    this.sourcedeviceconnectingprogress = value;
                    this.RaisePropertyChanged("SourceDeviceConnectingProgress");
                }
            }
        }
        /// <summary>
        /// Order matters. An empty slot reads DisConnected. A connection the user stopped reads
        /// ConnectedFailed, even if the device still reports NeedTrust. Only after that is the
        /// device's own status passed through. Reading this property while the device waits for
        /// unlock or trust also jumps the progress to 50, so any binding refresh fills the bar to
        /// the timer's cap.
        /// </summary>
        public ConnectedDeviceStatus SourceDeviceStatus
        {
            get
            {
                if (this.SourceDevice == null)
                {
                    return ConnectedDeviceStatus.DisConnected;
                }
                if (IsSourceDeviceConnectFailed)
                {
                    return ConnectedDeviceStatus.ConnectedFailed;
                }
                if (this.SourceDevice.Status == ConnectedDeviceStatus.NeedUnLock || this.SourceDevice.Status == ConnectedDeviceStatus.NeedTrust)
                {
                    this.SourceDeviceConnectingProgress = 50;
                }
                
                return this.SourceDevice.Status;
            }
        }

        private ObservableCollection<DataTreeNode> fakedevicedatatreelist;
        /// <summary>
        /// Lazily builds a root node named datatree_root and keeps only its Children collection.
        /// This gives bindings a collection that does not depend on any connected device or loaded
        /// tree.
        /// </summary>
        public ObservableCollection<DataTreeNode> FakeDeviceDataTreeList
        {
            get
            {
                if (fakedevicedatatreelist == null)
                {
                    DataTreeNode root = new DataTreeNode("datatree_root", "");
                    fakedevicedatatreelist = root.Children;
                }
                return fakedevicedatatreelist;
            }
        }
        /// <summary>
        /// Null until SelectDataCommand has built the source tree. The top-level data categories
        /// sit under the tree root.
        /// </summary>
        public ObservableCollection<DataTreeNode> SourceDeviceDataTreeList
        {
            get
            {
                if (this.SourceDevice != null && this.SourceDevice.DeviceDataTree != null )
                {
                    return this.SourceDevice.DeviceDataTree.Root.Children;
                }
                return null;
            }
        }
        public DataTreeNode SourceDeviceDataTree
        {
            get
            {
                if (this.SourceDevice != null && this.SourceDevice.DeviceDataTree != null)
                {
                    return this.SourceDevice.DeviceDataTree.Root;
                }
                return null;
            }
        }

        /// <summary>
        /// The number of bytes the current selection needs: the root's SelectedDataSize, or 0 when
        /// there is no source or its tree is not built yet. BeginTransferCommand compares it with
        /// the destination's TotalSize and RestSize, and the pie and the remaining-size text are
        /// derived from it.
        /// </summary>
        public long RequireSize
        {
            get
            {
                if (SourceDevice == null || SourceDevice.DeviceDataTree == null)
                {
                    return 0;
                }

                return SourceDeviceDataTree.SelectedDataSize;
            }
        }

        /// <summary>
        /// Display text for RequireSize. It is raised together with RequireSize whenever the tree
        /// root reports a new SelectedDataSizeStr.
        /// </summary>
        public string RequireSizeStr
        {
            get
            {
                return CommonHelper.GetStringFromSize(RequireSize);
            }
        }

       
        ///////============================================ DestinationDevice
        private ConnectedDeviceInfo destinationdevice;
        /// <summary>
        /// Mirrors SourceDevice, except that it raises its notifications only when the value
        /// actually changes, so assigning the same device again is silent. DestinationDeviceStatus
        /// is among them and drives the trust dialog through OnConnectViewModelChanged.
        /// </summary>
        public ConnectedDeviceInfo DestinationDevice
        {
            get
            {
                return this.destinationdevice;
            }
            set
            {
                if (this.destinationdevice != value)
                {
                    this.IsDestinationDeviceConnectFailed = false;
                    if (this.destinationdevice != null)
                    {
                        this.destinationdevice.IsSelected = false;
                    }
                    this.destinationdevice = value;
                    if (this.destinationdevice != null)
                    {
                        this.destinationdevice.IsSelected = true;
                    }
                    this.RaisePropertyChanged("DestinationDevice");
                    this.RaisePropertyChanged("DestinationDeviceStatus");
                    this.RaisePropertyChanged("PageStatus");
                    this.RaisePropertyChanged("IsSelectDataButtonEnable");
                    this.RaisePropertyChanged("IsChangeDeviceButtonEnable");
                }
            }
        }

        private DispatcherTimer destinationdevicestatustimer = null;
        /// <summary>
        /// Same progress logic as the source timer, but with a 500 ms tick, so progress reaches its
        /// cap of 50 after 25 seconds. Each of these timers is stopped only from its own tick
        /// handler.
        /// </summary>
        private DispatcherTimer DestinationDeviceStatusTimer
        {
            get
            {
                if (this.destinationdevicestatustimer == null)
                {
                    int ticksecond = 1;
                    this.destinationdevicestatustimer = new DispatcherTimer();
                    this.destinationdevicestatustimer.Interval = TimeSpan.FromMilliseconds(500);
                    this.destinationdevicestatustimer.Tick += delegate(object sender, EventArgs arg)
                    {
                        if (this.DestinationDevice == null)
                        {
                            ticksecond = 1;
                            this.destinationdevicestatustimer.Stop();
                            return;
                        }
                        if (IsDestinationDeviceConnectFailed)
                        {
                            ticksecond = 1;
                            this.destinationdevicestatustimer.Stop();
                            return;
                        }
                        if (this.DestinationDevice.Status == ConnectedDeviceStatus.NeedUnLock || this.DestinationDevice.Status == ConnectedDeviceStatus.NeedTrust)
                        {
                            if (ticksecond <= 50)
                            {
                                this.DestinationDeviceConnectingProgress = ticksecond;
                            }
                            else
                            {
                                this.DestinationDeviceConnectingProgress = 50;
                            }
                            ticksecond++;
                        }
                        else
                        {
                            ticksecond = 1;
                            this.destinationdevicestatustimer.Stop();
                        }
                    };
                }
                return this.destinationdevicestatustimer;
            }
        }

        public CheckiCloudOpenDialog CheckiCloudDialog
        {
            get { return checkiclouddialog; }
         }
        private double destinationdeviceconnectingprogress;
        public double DestinationDeviceConnectingProgress
        {
            get
            {
                return this.destinationdeviceconnectingprogress;
            }
            set
            {
                if (this.destinationdeviceconnectingprogress != value)
                {
                    this.destinationdeviceconnectingprogress = value;
                    this.RaisePropertyChanged("DestinationDeviceConnectingProgress");
                }
            }
        }
        /// <summary>
        /// Same order as SourceDeviceStatus: empty slot, then stopped by the user, then the
        /// device's own status. It has the same side effect of pinning
        /// DestinationDeviceConnectingProgress at 50 during unlock or trust.
        /// </summary>
        public ConnectedDeviceStatus DestinationDeviceStatus
        {
            get
            {
                if (this.DestinationDevice == null)
                {
                    return ConnectedDeviceStatus.DisConnected;
                }
                if (IsDestinationDeviceConnectFailed)
                {
                    return ConnectedDeviceStatus.ConnectedFailed;
                }
                if (this.DestinationDevice.Status == ConnectedDeviceStatus.NeedUnLock || this.DestinationDevice.Status == ConnectedDeviceStatus.NeedTrust)
                {
                    this.DestinationDeviceConnectingProgress = 50;
                }
                return this.DestinationDevice.Status;
            }
        }
        ///////============================================ 

        private ConnectPageStatus pagestatus;
        /// <summary>
        /// A stored selectdata survives only while both slots are filled and both devices report
        /// prepared. In every other case the getter overwrites the field with connect and raises no
        /// notification. Example: after SelectDataCommand sets selectdata, unplugging the
        /// destination empties its slot, the next read returns connect, and the stored value stays
        /// connect even after the phone comes back.
        /// </summary>
        public ConnectPageStatus PageStatus
        {
            get
            {
                if (this.pagestatus == ConnectPageStatus.selectdata)
                {
                    if (this.SourceDevice != null && this.DestinationDevice != null)
                    {
                        if (this.SourceDevice.Status == ConnectedDeviceStatus.prepared && this.DestinationDevice.Status == ConnectedDeviceStatus.prepared)
                        {
                            return this.pagestatus;
                        }
                    }
                }

                this.pagestatus = ConnectPageStatus.connect;

                return this.pagestatus;
            }
            // Raises only on change. Because the getter may already have reset the field without
            // notice, setting selectdata again after such a reset does raise.
            set
            {
                if (this.pagestatus != value)
                {
                    this.pagestatus = value;
                    this.RaisePropertyChanged("PageStatus");
                }
            }
        }

        /// <summary>
        /// The last swap started by ChangeDeviceCommand. It blocks a second swap while it runs,
        /// SelectDataCommand waits on it, and SendReportWhileBeginTransfer logs Event_Source_Ready
        /// whenever it is non-null, that is, once any swap has been started.
        /// </summary>
        private Task ChangeDeviceTask;
        /// <summary>
        /// Swaps the two slots with an animation. If a swap is still running, a message is shown
        /// and nothing else happens. Otherwise a background task queues the entry animations on the
        /// UI thread, sleeps one second, swaps the devices, then queues the exit animations.
        /// </summary>
        public RelayCommand ChangeDeviceCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (ChangeDeviceTask != null)
                        {
                            if (!ChangeDeviceTask.IsCompleted)
                            {
                                MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_ischangingdevicemessage_text"), Application.Current.MainWindow, MessageDialogType.InformationWithOKTemplate);
                                return;
                            }
                        }
                        ChangeDeviceTask = Task.Factory.StartNew(() =>
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // ConnectContent must be assigned before this command runs,
                                // because both device canvases are found by name inside it, under
                                // SourceDeviceContent and DestinationDeviceContent.
                                FrameworkElement sourceelement = ConnectContent.GetChildObject<ContentControl>("SourceDeviceContent").GetChildObject<Canvas>("MobileCanvas");
                                FrameworkElement destinationelement = ConnectContent.GetChildObject<ContentControl>("DestinationDeviceContent").GetChildObject<Canvas>("MobileCanvas");

                                ChangeDeviceDestinationDeviceEntryCanvasStoryBoard.Begin(destinationelement);
                                ChangeDeviceSourceDeviceContentEntryStoryBoard.Begin(sourceelement);
                            });
                            // The entry animations were only queued with BeginInvoke, so this
                            // fixed pause is what keeps the swap from happening before they have
                            // played.
                            Thread.Sleep(1000);
                            // Held with the device-list handler, so a phone that connects or
                            // leaves does not fill a slot in the middle of the swap.
                            lock (prepareddevicecollectionlock)
                            {
                                // Both slots are cleared before they are refilled. Direct
                                // assignment would lose a selection mark: with source A and
                                // destination B, setting SourceDevice to B marks B, then setting
                                // DestinationDevice to A clears IsSelected on the outgoing B.
                                // Going through null unmarks A and B first, then marks B and A,
                                // and it also resets both connect-failed flags.
                                ConnectedDeviceInfo temp = this.SourceDevice;
                                ConnectedDeviceInfo temp2 = this.DestinationDevice;

                                this.SourceDevice = null;
                                this.DestinationDevice = null;


                                this.SourceDevice = temp2;
                                this.DestinationDevice = temp;
                            }

                            // The exit animations are queued after the swap, so the canvases come
                            // back showing the exchanged devices.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {

                                FrameworkElement sourceelement = ConnectContent.GetChildObject<ContentControl>("SourceDeviceContent").GetChildObject<Canvas>("MobileCanvas");
                                FrameworkElement destinationelement = ConnectContent.GetChildObject<ContentControl>("DestinationDeviceContent").GetChildObject<Canvas>("MobileCanvas");

                                ChangeDeviceDestinationDeviceExitCanvasStoryBoard.Begin(destinationelement);
                                ChangeDeviceSourceDeviceContentExitStoryBoard.Begin(sourceelement);
                            });
                        });
                    }
                );
            }
        }
        /// <summary>
        /// Follows only the loading flag, while IsSelectDataButtonEnable further down follows
        /// device readiness. SelectDataCommand raises this one around its background work.
        /// </summary>
        public bool IsSelectDataButtonEnabled
        {
            get
            {
                return !this.IsLoading;
            }
        }
        /// <summary>
        /// IsLoadingShow and IsOtherShow are opposites: while the tree loads, the loading view is
        /// Visible and the rest Collapsed, and the reverse afterwards.
        /// </summary>
        public Visibility IsLoadingShow
        {
            get
            {
                if (this.IsLoading)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility IsOtherShow
        {
            get
            {
                if (this.IsLoading)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

        }
        /// <summary>
        /// Plain field with no notification of its own. Whoever changes it must raise
        /// IsLoadingShow, IsOtherShow and IsSelectDataButtonEnabled, as SelectDataCommand does.
        /// </summary>
        private bool IsLoading = false;
        /// <summary>
        /// Moves to data selection. It first waits for any swap so that SourceDevice is final,
        /// switches the page and loading state, then builds the source tree on a background task.
        /// The tree is built once per device object: it is kept on the ConnectedDeviceInfo, and
        /// OnDataTreeChanged is attached to its root only when it is first built, so later visits
        /// reuse both.
        /// </summary>
        public RelayCommand SelectDataCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (this.ChangeDeviceTask != null)
                        {
                            // Wait blocks the calling thread until the swap task, including its
                            // one-second pause, has finished.
                            this.ChangeDeviceTask.Wait();
                        }

                        this.PageStatus = ConnectPageStatus.selectdata;
                        this.IsLoading = true;
                        this.RaisePropertyChanged("IsLoadingShow");
                        this.RaisePropertyChanged("IsOtherShow");
                        this.RaisePropertyChanged("IsSelectDataButtonEnabled");

                        // Captured by both lambdas. The continuation runs only after the first
                        // task completes, so it sees the value set in the catch block.
                        bool IsSuccess = true;
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                if (this.SourceDevice.DeviceDataTree == null)
                                {
                                    // An exception from building the tree or attaching the handler
                                    // is logged. The continuation then turns the page back to
                                    // connect, so the exception does not escape the task.
                                    this.SourceDevice.initDeviceDataTree();
                                    this.SourceDevice.DeviceDataTree.Root.PropertyChanged += this.OnDataTreeChanged;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                LogHelper.WriteLog(ex.Message, ex);
                                IsSuccess = false;
                            }
                        }).ContinueWith((task) =>
                        {
                            this.IsLoading = false;
                            this.RaisePropertyChanged("IsLoadingShow");
                            this.RaisePropertyChanged("IsOtherShow");
                            this.RaisePropertyChanged("IsSelectDataButtonEnabled");
                            
                            // On success the tree is refreshed and every size-dependent binding is
                            // raised, because both the selection and the destination figures may
                            // have changed since the page was last shown.
                            if (IsSuccess)
                            {
                                this.SourceDevice.DeviceDataTree.UpdataTree();
                                this.RaisePropertyChanged("DestinationDeviceUsedSize");
                                this.RaisePropertyChanged("DestinationDeviceRestSize");
                                this.RaisePropertyChanged("DestinationDeviceRestSizeAfter");
                                this.RaisePropertyChanged("DestinationDeviceUsedPathData");
                                this.RaisePropertyChanged("SourceDeviceSelectedPathData");
                                this.RaisePropertyChanged("IsClearDestinationDeviceShow");
                                this.RaisePropertyChanged("SourceDeviceDataTreeList");
                                this.RaisePropertyChanged("SourceDeviceDataTree");

                                this.RaisePropertyChanged("RequireSize");
                                this.RaisePropertyChanged("RequireSizeStr");
                            }
                            else
                            {
                                // Failure drops back to the connect page. A later try builds the
                                // tree again only if DeviceDataTree is still null.
                                this.PageStatus = ConnectPageStatus.connect;
                            }
                        });

                    }
                );
            }
        }
        /// <summary>
        /// Runs a fixed chain of gates, and any of them can show a dialog and stop: registration,
        /// capacity, removal of empty media from the selection, iCloud checks, the
        /// CheckiCareFoneApp check for photos, the messages preconditions and the empty-selection
        /// check. Only when all of them pass is the report sent on a background task and the
        /// transfer page opened.
        /// </summary>
        public RelayCommand BeginTransferCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        // An unregistered user gets the registration dialog and the command ends
                        // there, whatever the dialog's outcome. Another click runs the check
                        // again.
                        if (!UserHelper.GetInstance().IsCurrentUserEffective())
                        {
                            Window window = new RegisterDialog();
                            window.Owner = Application.Current.MainWindow;
                            window.ShowDialog();
                            return;
                        }

                        // Total size is checked first, so a selection that could never fit gets
                        // its own message, then free space. Example: 40 GB selected fails the
                        // first test on a 32 GB phone, and fails the second on a 64 GB phone with
                        // 30 GB free.
                        if (this.RequireSize > this.DestinationDevice.TotalSize)
                        {
                            MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_destinationdevicertotalsizetoosmall_text"), Application.Current.MainWindow, MessageDialogType.InformationWithOKTemplate);
                            return;
                        }
                        if (this.RequireSize > this.DestinationDevice.RestSize)
                        {
                            MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_destinationdevicerestsizetoosmall_text"), Application.Current.MainWindow, MessageDialogType.InformationWithOKTemplate);
                            return;
                        }
                        if (this.IsClearDestinationDevice)
                        {
                            MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_confirmcleardestinationdevice_text"), Application.Current.MainWindow, MessageDialogType.InformationWithOKTemplate);
                        }
                        // Music, video and ibooks nodes that are selected but have a DataSize of 0
                        // are unselected here, so they are not carried into the later checks or
                        // the report.
                        if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_musics").IsSelected == true)
                        {
                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_musics").DataSize == 0)
                            {
                                this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_musics").IsSelected = false;
                            }
                        }
                        if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_videos").IsSelected == true)
                        {
                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_videos").DataSize == 0)
                            {
                                this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_videos").IsSelected = false;
                            }
                        }

                        if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_ibooks").IsSelected == true)
                        {
                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_ibooks").DataSize == 0)
                            {
                                this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_ibooks").IsSelected = false;
                            }
                        }



                        // These checks run only when messages are not selected; with messages
                        // selected, the messages branch below applies instead. For each selected
                        // safariremarks, schedules, contacts or notes node, IsICloudOpen returning
                        // true for the matching table on either phone shows the iCloud dialog and
                        // ends the command.
                        if (!this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_messages").IsSelected)
                        {
                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_safariremarks").IsSelected)
                            {
                                if (this.SourceDevice.Manager.IsICloudOpen(ICloudOpenType.WebHistoryTable) || this.DestinationDevice.Manager.IsICloudOpen(ICloudOpenType.WebHistoryTable))
                                {
                                    Window iclouddialog = new CheckiCloudOpenDialog();
                                    iclouddialog.Owner = Application.Current.MainWindow;
                                    iclouddialog.ShowDialog();
                                    return;
                                }
                            }
                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_schedules").IsSelected)
                            {
                                if (this.SourceDevice.Manager.IsICloudOpen(ICloudOpenType.CalendarTable) || this.DestinationDevice.Manager.IsICloudOpen(ICloudOpenType.CalendarTable))
                                {
                                    Window iclouddialog = new CheckiCloudOpenDialog();
                                    iclouddialog.Owner = Application.Current.MainWindow;
                                    iclouddialog.ShowDialog();
                                    return;
                                }
                            }
                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_contacts").IsSelected)
                            {
                                if (this.SourceDevice.Manager.IsICloudOpen(ICloudOpenType.ContactTable) || this.DestinationDevice.Manager.IsICloudOpen(ICloudOpenType.ContactTable))
                                {
                                    Window iclouddialog = new CheckiCloudOpenDialog();
                                    iclouddialog.Owner = Application.Current.MainWindow;
                                    iclouddialog.ShowDialog();
                                    return;
                                }
                            }

                            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_notes").IsSelected)
                            {
                                if (this.SourceDevice.Manager.IsICloudOpen(ICloudOpenType.NoteTable) || this.DestinationDevice.Manager.IsICloudOpen(ICloudOpenType.NoteTable))
                                {
                                    Window iclouddialog = new CheckiCloudOpenDialog();
                                    iclouddialog.Owner = Application.Current.MainWindow;
                                    iclouddialog.ShowDialog();
                                    return;
                                }

                            }

                            // A non-zero result from CheckiCareFoneApp on the destination matters
                            // only when photos are selected.
                            if (this.DestinationDevice.Manager.CheckiCareFoneApp() != 0)
                            {
                                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_photos").IsSelected)
                                {
                                    CheckiCareFoneDialog iCare = new CheckiCareFoneDialog();
                                    iCare.Owner = Application.Current.MainWindow;
                                    // Polls on a background task while the modal dialog is open.
                                    // It closes the dialog if either slot empties, sets
                                    // IsiCareFoneOk and stops once CheckiCareFoneApp returns 0,
                                    // and stops when the dialog is no longer visible.
                                    Task.Factory.StartNew(() =>
                                    {
                                        while (true)
                                        {
                                            if (this.DestinationDevice == null || this.SourceDevice == null)
                                            {
                                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                {
                                                    iCare.Close();
                                                });
                                                break;
                                            }
                                            iCare.IsiCareFoneOk = this.DestinationDevice.Manager.CheckiCareFoneApp() == 0;
                                            if (iCare.IsiCareFoneOk)
                                            {
                                                break;
                                            }
                                            if (!iCare.IsVisible)
                                            {
                                                break;
                                            }
                                        }
                                    });

                                    // ShowDialog blocks until the dialog closes. If a device is
                                    // gone the command ends; otherwise a check that still fails
                                    // unselects photos, and the transfer goes on without them.
                                    iCare.ShowDialog();
                                    if (this.DestinationDevice == null || this.SourceDevice == null)
                                    {
                                        return;
                                    }
                                    else
                                    {
                                        if (!iCare.IsiCareFoneOk)
                                        {
                                            this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_photos").IsSelected = false;
                                        }
                                    }
                                }
                            }

                        }

                        // With messages selected, four more conditions apply in order: the
                        // source's SystemVersion must not compare greater than the destination's,
                        // the source must have no backup password, IsFindMyiPhoneOpen must be
                        // false on the destination, and the user must confirm with OK. Cancel is
                        // logged as Toast_ClearTarget_Cancel.
                        if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_messages").IsSelected)
                        {
                            if(this.SourceDevice.SystemVersion.CompareTo(this.DestinationDevice.SystemVersion) > 0)
                            {
                                MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_confirmsystemversionfromhightolow_text"), Application.Current.MainWindow, MessageDialogType.InformationWithOKTemplate);
                                return;
                            }

                            if (this.SourceDevice.Manager.IsHasBackupPassword())
                            {
                                MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_sourcedevicehasbackuppasswordmessage_text"), Application.Current.MainWindow, MessageDialogType.None);
                                return;
                            }
                            if (this.DestinationDevice.Manager.IsFindMyiPhoneOpen())
                            {
                                MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_findmyiphoneisopenmessage_text"), Application.Current.MainWindow, MessageDialogType.None);
                                return;
                            }

                            // The confirmation text is a format string filled with the
                            // destination's DeviceName.
                            string Message = String.Format(LanguageHelper.GetInstance().GetString("messagebox_confirmcleardestinationdevice_text"), this.DestinationDevice.DeviceName);
                            MessageDialogResult result = MessageDialog.ShowMessage(Message, Application.Current.MainWindow, MessageDialogType.QuestionWithOKCancelTemplate);
                            if (result != MessageDialogResult.OK)
                            {
                                LogHelper.WriteWebLog(UserOperation.Toast_ClearTarget_Cancel, "");
                                return;
                            }

                        }

                        // Checked last, after photos and empty media categories may have been
                        // unselected above.
                        if (this.SourceDevice.DeviceDataTree.HasNoChildSelected)
                        {
                            MessageDialog.ShowMessage(LanguageHelper.GetInstance().GetString("messagebox_sourcedevicehasnodataselectedmessage_text"), Application.Current.MainWindow, MessageDialogType.InformationWithOKTemplate);
                            return;
                        }

                        // The report runs on its own task and any exception from it is swallowed,
                        // so a logging failure does not stop the transfer. Navigation is issued at
                        // once, without waiting for the report.
                        Task.Factory.StartNew(() => 
                        {
                        
                        try
                        {
                            SendReportWhileBeginTransfer();
                        }
                        catch
                        {
                        }
                        });
                        NavigationCommands.GoToPage.Execute("/Views/Pages/page_transfer.xaml", null);
                    }
                );
            }
        }

        /// <summary>
        /// Sends one web-log event per fact about this transfer: device types and system versions,
        /// the number of connected devices, whether a swap was started, whether
        /// ChangeSelectedDevice was used, and whether either device needed trust. Then comes
        /// Event_All_Contents when the root is selected, or one event per selected category, and
        /// finally the messages and photo flags. It runs on a background task and reads the slots
        /// as they are at that moment.
        /// </summary>
        private void SendReportWhileBeginTransfer()
        {
            // Pairs are written as "source=>destination": a source type A and a destination type B
            // give "A=>B".
            string report1 = String.Format("{0}=>{1}",
                this.SourceDevice.DeviceType,
                this.DestinationDevice.DeviceType);
            LogHelper.WriteWebLog(UserOperation.EventDevice, report1);
            string report2 = String.Format("{0}=>{1}",
                this.SourceDevice.SystemVersion,
                this.DestinationDevice.SystemVersion);
            LogHelper.WriteWebLog(UserOperation.EventInfo, report2);

            string infocount = String.Format("{0}", this.AllDeviceList.Count);
            LogHelper.WriteWebLog(UserOperation.Event_Prepare_Info, infocount);
            if (this.ChangeDeviceTask != null)
            {
                LogHelper.WriteWebLog(UserOperation.Event_Source_Ready, "");
            }
            if (this.IsChangedSelectedDevice)
            {
                LogHelper.WriteWebLog(UserOperation.Event_Source_Switches, "");
            }
            // OnConnectViewModelChanged sets HasNeedTrust, and nothing in this class clears it, so
            // a single trust prompt during the session is enough for Unlock_Info_Yes.
            if (this.HasNeedTrust)
            {
                LogHelper.WriteWebLog(UserOperation.Event_Unlock_Info_Yes, "");
            }
            else
            {
                LogHelper.WriteWebLog(UserOperation.Event_Unlock_Info_No, "");
            }
            LogHelper.WriteWebLog(UserOperation.Event_Start_Info, "");
            // When the root is selected, only Event_All_Contents is sent and the per-category
            // events are skipped.
            if (this.SourceDevice.DeviceDataTree.Root.IsSelected)
            {
                LogHelper.WriteWebLog(UserOperation.Event_All_Contents, "");
            }
            else
            {
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_contacts").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Contact_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_messages").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Messages_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_callinghistory").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_CallHistory_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_notes").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Notes_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_schedules").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Calendar_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_voicenotes").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Voice_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_personaldata_safariremarks").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Safari_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_photos").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Photo_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_videos").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Video_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_musics").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Music_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_ringtones").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_Ringtone_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_ibooks").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_EBook_Move, "");
                }
                if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_appdata").IsSelected)
                {
                    LogHelper.WriteWebLog(UserOperation.Event_App_Move, "");
                }
            }
            // The messages yes/no event is sent whether or not the root was selected.
            if (!this.SourceDevice.DeviceDataTree.FindChildByName("datatree_communicationdata_messages").IsSelected)
            {
                LogHelper.WriteWebLog(UserOperation.Event_Messages_Checked_No, "");
            }
            else
            {
                LogHelper.WriteWebLog(UserOperation.Event_Messages_Checked_Yes, "");
            }
            if (this.SourceDevice.DeviceDataTree.FindChildByName("datatree_mediadata_photos").IsSelected)
            {
                LogHelper.WriteWebLog(UserOperation.Event_PhotoCheck, "1");
            }
        }

        private bool iscleardestinationdevice;
        public bool IsClearDestinationDevice
        {
            get
            {
                return false;
            }
            set
            {
                if (iscleardestinationdevice != value)
                {
                    iscleardestinationdevice = value;
                    this.RaisePropertyChanged("IsClearDestinationDevice");
                }
            }
        }
        /// <summary>
        /// Only records that the user changed the selected device. The flag feeds the
        /// Event_Source_Switches report and is never reset here.
        /// </summary>
        public RelayCommand ChangeSelectedDevice
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        this.IsChangedSelectedDevice = true;
                    }
                );
            }
        }

        private bool IsChangedSelectedDevice = false;
        private bool HasNeedTrust = false;
        /// <summary>
        /// Returns to the connect page. PageStatus raises only if the stored value was not already
        /// connect.
        /// </summary>
        public RelayCommand BackwardCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        this.PageStatus = ConnectPageStatus.connect;
                    }
                );
            }
        }
        /// <summary>
        /// Set by the stop commands and cleared by the retry commands or by assigning a different
        /// device to the slot. While it is set, the status getters report ConnectedFailed and the
        /// progress timers stop on their next tick.
        /// </summary>
        private bool IsSourceDeviceConnectFailed = false;
        private bool IsDestinationDeviceConnectFailed = false;
        /// <summary>
        /// Only a device that is not yet prepared can be marked failed. Raising SourceDeviceStatus
        /// makes the getter return ConnectedFailed and also runs OnConnectViewModelChanged again.
        /// </summary>
        public RelayCommand SourceDeviceStopConnectingCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (this.SourceDevice.Status != ConnectedDeviceStatus.prepared)
                        {
                            IsSourceDeviceConnectFailed = true;
                            this.RaisePropertyChanged("SourceDeviceStatus");
                        }
                    }
                );
            }
        }
        /// <summary>
        /// Destination counterpart of the stop command, with the same prepared check.
        /// </summary>
        public RelayCommand DestinationDeviceStopConnectingCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (this.DestinationDevice.Status != ConnectedDeviceStatus.prepared)
                        {
                            IsDestinationDeviceConnectFailed = true;
                            this.RaisePropertyChanged("DestinationDeviceStatus");
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Root content control of the connect view. ChangeDeviceCommand searches it by name, and
        /// it is assigned from outside this class.
        /// </summary>
        public ContentControl ConnectContent;
        /// <summary>
        /// Clears the failed flag so the status getter again passes through the device's own
        /// status, then raises SourceDeviceStatus from a background task. That also runs the trust
        /// dialog logic again through OnConnectViewModelChanged.
        /// </summary>
        public RelayCommand SourceDeviceRetryConnectCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (this.SourceDevice.Status != ConnectedDeviceStatus.prepared)
                        {
                            IsSourceDeviceConnectFailed = false;
                            Task.Factory.StartNew(() =>
                            {
                                this.RaisePropertyChanged("SourceDeviceStatus");
                            });
                        }
                    }
                );
            }
        }
        /// <summary>
        /// Destination counterpart of the retry command.
        /// </summary>
        public RelayCommand DestinationDeviceRetryConnectCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (this.DestinationDevice.Status != ConnectedDeviceStatus.prepared)
                        {
                            IsDestinationDeviceConnectFailed = false;
                            Task.Factory.StartNew(() =>
                            {
                                this.RaisePropertyChanged("DestinationDeviceStatus");
                            });
                        }
                    }
                );
            }
        }


        //helpbuttonclick command 
        public RelayCommand ConnectHelpCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        // A new help dialog is created on every run and shown modally, centred on
                        // the main window.
                        Window window = new ConnectHelpDialog();
                        window.Owner = Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        window.ShowDialog();
                    }
                    );
            }
        }

        ///////==========================================================
        // 目标设备占用了多少空间
        public string DestinationDeviceUsedSize
        {
            get
            {
                // Falls back to "0B" when no destination is assigned.
                if (destinationdevice != null)
                {
                    return CommonHelper.GetStringFromSize(this.DestinationDevice.UsedSize);
                }
                return "0B";

            }
        }

        /// <summary>
        /// Builds the used-space wedge of a pie with radius 100 centred at (0,100): from the centre
        /// up to (0,0), clockwise through UsedSize/TotalSize of a full turn, then back to the
        /// centre. The large-arc flag is set once the angle passes π. Example: 48 of 64 GB used
        /// gives 1.5π, so the arc ends at (-100,100) with flag 1; 16 of 64 gives π/2, ending at
        /// (100,100) with flag 0.
        /// </summary>
        public Geometry DestinationDeviceUsedPathData
        {
            get
            {
                string geometrydata = "M 0,100 L0,0 {0} L0,100";
                double angle = (double)this.DestinationDevice.UsedSize / this.DestinationDevice.TotalSize * Math.PI * 2;

                // The angle must exceed π by more than 0.0001 to take the large-arc flag, so a
                // disk exactly half full is drawn with flag 0.
                if (angle - Math.PI > 0.0001)
                {
                    double x = 100 * Math.Sin(angle);
                    double y = 100 - 100 * Math.Cos(angle);
                    // The coordinates are written in the invariant culture, which Geometry.Parse
                    // expects.
                    geometrydata = String.Format(geometrydata, "A100,100 0 1 1 " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    double x = 100 * Math.Sin(angle);
                    double y = 100 - 100 * Math.Cos(angle);
                    geometrydata = String.Format(geometrydata, "A100,100 0 0 1 " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture));
                }
                return Geometry.Parse(geometrydata);
            }
        }
        /// <summary>
        /// Draws the selection wedge directly after the used wedge. It starts where the used arc
        /// ends and sweeps RequireSize/TotalSize of a turn, measured against the destination's
        /// capacity. Example: 16 of 64 GB used starts at (100,100); 40 GB selected is 1.25π, the
        /// sum of 1.75π fits, the large-arc flag is 1, and the arc ends near (-70.71,29.29).
        /// </summary>
        public Geometry SourceDeviceSelectedPathData
        {
            get
            {
                if (this.SourceDevice == null || this.SourceDevice.DeviceDataTree == null)
                {
                    return null;
                }
                double destinationangle = (double)this.DestinationDevice.UsedSize / this.DestinationDevice.TotalSize * Math.PI * 2;

                double startx = 100 * Math.Sin(destinationangle);
                double starty = 100 - 100 * Math.Cos(destinationangle);
                string geometrydata = "M 0,100 L" + startx.ToString(CultureInfo.InvariantCulture) + "," + starty.ToString(CultureInfo.InvariantCulture) + " {0} L0,100";
                double sourceangle = (double)this.RequireSize / this.DestinationDevice.TotalSize * Math.PI * 2;
                // Clamp so the two wedges never pass a full turn. With 48 of 64 used (1.5π) and 32
                // selected (π), the sum of 2.5π exceeds 2π, so the selection is cut to 0.5π and
                // ends back at the top, (0,0), with flag 0.
                if (destinationangle + sourceangle - Math.PI * 2 > 0.0001)
                {
                    sourceangle = Math.PI * 2 - destinationangle;
                }
                if (sourceangle - Math.PI > 0.0001)
                {
                    double x = 100 * Math.Sin(destinationangle + sourceangle);
                    double y = 100 - 100 * Math.Cos(destinationangle + sourceangle);
                    geometrydata = String.Format(geometrydata, "A100,100 0 1 1 " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    double x = 100 * Math.Sin(destinationangle + sourceangle);
                    double y = 100 - 100 * Math.Cos(destinationangle + sourceangle);
                    geometrydata = String.Format(geometrydata, "A100,100 0 0 1 " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture));
                }
                return Geometry.Parse(geometrydata);
            }
        }

        /// <summary>
        /// Uses the device's own RestSize figure, while DestinationDeviceRestSizeAfter works from
        /// TotalSize minus UsedSize.
        /// </summary>
        public string DestinationDeviceRestSize
        {
            get
            {
                if (this.DestinationDevice != null)
                {
                    return CommonHelper.GetStringFromSize(this.DestinationDevice.RestSize);
                }
                return "0B";
            }
        }
        /// <summary>
        /// Free space left after the transfer, floored at zero. Example: 64 GB total, 16 used and
        /// 40 selected gives 8 GB; with 50 selected the 48 GB free is exceeded, and the helper is
        /// given 0.
        /// </summary>
        public string DestinationDeviceRestSizeAfter
        {
            get
            {
                if (this.DestinationDevice != null)
                {
                    long restsize = this.DestinationDevice.TotalSize - this.DestinationDevice.UsedSize;
                    long requiresize;
                    if (this.SourceDevice == null || this.SourceDevice.DeviceDataTree == null)
                    {
                        requiresize = 0;
                    }
                    else
                    {
                        requiresize = this.RequireSize;
                    }

                    if (restsize >= requiresize)
                    {
                        return CommonHelper.GetStringFromSize(restsize - requiresize);
                    }
                    return CommonHelper.GetStringFromSize(0);
                }
                return "0B";
            }
        }
        /// <summary>
        /// Visible when the selected size is larger than TotalSize minus UsedSize on the
        /// destination, for example 50 GB selected against 48 GB free. It stays collapsed when
        /// there is no destination.
        /// </summary>
        public Visibility IsClearDestinationDeviceShow
        {
            get
            {
                if (this.DestinationDevice != null)
                {
                    if (this.SourceDevice.DeviceDataTree.Root.SelectedDataSize > (this.DestinationDevice.TotalSize - this.DestinationDevice.UsedSize))
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handler for the list's change event; it may arrive off the UI thread, which is why the
        /// rebuild is dispatched. Under the shared lock it takes a fresh snapshot, looks each
        /// filled slot up again by UUID, then fills each null slot with the first device whose UUID
        /// differs from the other slot. Example: list A, B, C with slots A and B; if Query gives
        /// null once B leaves, the destination is refilled with C.
        /// </summary>
        public void OnDeviceListChanged(object sender)
        {
            lock (prepareddevicecollectionlock)
            {
                this.AllDeviceList = ConnectedDeviceList.GetInstance().QueryAll();
                if (this.SourceDevice != null)
                {
                    this.SourceDevice = ConnectedDeviceList.GetInstance().Query(this.SourceDevice.UUID);
                }
                if (this.DestinationDevice != null)
                {
                    this.DestinationDevice = ConnectedDeviceList.GetInstance().Query(this.DestinationDevice.UUID);
                }
                if (this.SourceDevice == null)
                {
                    // The source is filled first. With two devices and both slots empty, the
                    // source gets the first device and the destination the second. With one
                    // device, only the source is filled.
                    this.SourceDevice = this.AllDeviceList.FirstOrDefault(p => (this.DestinationDevice != null) ? p.UUID != this.DestinationDevice.UUID : true);
                }
                if (this.DestinationDevice == null)
                {
                    this.DestinationDevice = this.AllDeviceList.FirstOrDefault(p => (this.SourceDevice != null) ? p.UUID != this.SourceDevice.UUID : true);

                }
            }

            // The collection rebuild is pushed to the UI thread and runs outside this lock; it
            // takes the lock again itself.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.UpdatePreparedDeviceCollection();
            });

        }

        /// <summary>
        /// SelectDataCommand attaches this to the source tree root. A change of SelectedDataSizeStr
        /// means the selection size moved, so every binding derived from RequireSize is raised;
        /// other property names are ignored.
        /// </summary>
        public void OnDataTreeChanged(object sender, PropertyChangedEventArgs arg)
        {
            switch (arg.PropertyName)
            {
                case "SelectedDataSizeStr":
                    {
                        this.RaisePropertyChanged("DestinationDeviceUsedSize");
                        this.RaisePropertyChanged("DestinationDeviceRestSize");
                        this.RaisePropertyChanged("DestinationDeviceRestSizeAfter");
                        this.RaisePropertyChanged("DestinationDeviceUsedPathData");
                        this.RaisePropertyChanged("SourceDeviceSelectedPathData");
                        this.RaisePropertyChanged("IsClearDestinationDeviceShow");
                        this.RaisePropertyChanged("RequireSize");
                        this.RaisePropertyChanged("RequireSizeStr");
                        break;

                    }
                default:
                    {
                        break;
                    }
            }
        }

        private TrustDialog trustdialog;
        /// <summary>
        /// Created on first use and reused for every status change, owned by and centred on the
        /// main window.
        /// </summary>
        private TrustDialog TrustDialog
        {
            get
            {
                if (this.trustdialog == null)
                {
                    this.trustdialog = new TrustDialog();
                    this.trustdialog.Owner = Application.Current.MainWindow;
                    this.trustdialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                return this.trustdialog;
            }
        }
        /// <summary>
        /// Runs for every notification the view model raises on itself. A status change sets
        /// HasNeedTrust if either slot needs trust. It then asks the trust dialog to show the names
        /// of slots that need trust or unlock, passing null for the others. The call is made even
        /// when both arguments are null, and ShowTrustDialog decides how to handle that.
        /// </summary>
        public void OnConnectViewModelChanged(object sender, PropertyChangedEventArgs arg)
        {
            switch (arg.PropertyName)
            {
                case "SourceDeviceStatus":
                case "DestinationDeviceStatus":
                    {
                        if (this.SourceDeviceStatus == ConnectedDeviceStatus.NeedTrust || this.DestinationDeviceStatus == ConnectedDeviceStatus.NeedTrust)
                        {
                            HasNeedTrust = true;
                        }

                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The statuses are read again on the UI thread when the queued call
                            // runs, so the names reflect the state at that time rather than when
                            // the notification was raised.
                            this.TrustDialog.ShowTrustDialog((this.SourceDeviceStatus == ConnectedDeviceStatus.NeedTrust || this.SourceDeviceStatus == ConnectedDeviceStatus.NeedUnLock) ? this.SourceDevice.DeviceName : null,
                                (this.DestinationDeviceStatus == ConnectedDeviceStatus.NeedTrust || this.DestinationDeviceStatus == ConnectedDeviceStatus.NeedUnLock) ? this.DestinationDevice.DeviceName : null);
                        });
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Enabled when at least one slot is filled.
        /// </summary>
        public bool IsChangeDeviceButtonEnable
        {
            get
            {
                if (this.SourceDevice == null && this.DestinationDevice == null)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Requires both slots filled and both devices prepared, the same condition under which
        /// PageStatus keeps selectdata.
        /// </summary>
        public bool IsSelectDataButtonEnable
        {
            get
            {
                if (this.SourceDevice == null || this.DestinationDevice == null)
                {
                    return false;
                }
                if (this.SourceDevice.Status == ConnectedDeviceStatus.prepared && this.DestinationDevice.Status == ConnectedDeviceStatus.prepared)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
