/*
 * Declares six WPF dependency properties (title, device, status, progress, and the stop and retry
 * commands) that the control's XAML and its host bind to. Each CLR property only forwards to
 * GetValue or SetValue on its registered property. None of the registrations gives metadata, so
 * the properties have no defaults beyond their types' own and no change callbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DeviceDataTransfer.Models;

namespace DeviceDataTransfer.Views.UserControls
{
    /// <summary>
    /// One side of the connect page: its phone, the phone's status with its connecting progress,
    /// and the stop and retry buttons, all inside the Canvas named MobileCanvas.
    /// </summary>
    public partial class DeviceSlot : UserControl
    {
        /// <summary>
        /// These are registered without metadata, so Title and Device start as null, and setting a
        /// new value runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DeviceSlot));
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(ConnectedDeviceInfo), typeof(DeviceSlot));
        /// <summary>
        /// With no metadata, Status starts at the enum's zero value and Progress at 0.0 until
        /// something sets or binds them.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(ConnectedDeviceStatus), typeof(DeviceSlot));
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(DeviceSlot));
        /// <summary>
        /// Both commands start as null, so nothing can be invoked until the host sets them.
        /// </summary>
        public static readonly DependencyProperty StopCommandProperty = DependencyProperty.Register("StopCommand", typeof(ICommand), typeof(DeviceSlot));
        public static readonly DependencyProperty RetryCommandProperty = DependencyProperty.Register("RetryCommand", typeof(ICommand), typeof(DeviceSlot));

        public DeviceSlot()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF bindings and XAML set the dependency property directly without calling these
        /// setters. Any logic added to a wrapper would therefore be skipped for those callers.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ConnectedDeviceInfo Device
        {
            get { return (ConnectedDeviceInfo)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        public ConnectedDeviceStatus Status
        {
            get { return (ConnectedDeviceStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public ICommand StopCommand
        {
            get { return (ICommand)GetValue(StopCommandProperty); }
            set { SetValue(StopCommandProperty, value); }
        }

        public ICommand RetryCommand
        {
            get { return (ICommand)GetValue(RetryCommandProperty); }
            set { SetValue(RetryCommandProperty, value); }
        }
    }
}
