using System;
using System.Windows;
using DeviceDataTransfer.Helpers;

namespace DeviceDataTransfer
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Strings are loaded before base.OnStartup raises Startup, so its handlers and the
            // first window already find them.
            foreach (ResourceDictionary resources in this.Resources.MergedDictionaries)
            {
                LanguageHelper.GetInstance().Load(resources);
            }
            base.OnStartup(e);
        }
    }
}
