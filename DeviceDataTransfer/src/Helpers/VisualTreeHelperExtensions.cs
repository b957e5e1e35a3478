using System;
using System.Windows;
using System.Windows.Media;

namespace DeviceDataTransfer.Helpers
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// The first element of type T with this name below the parent in the visual tree, or null.
        /// </summary>
        public static T GetChildObject<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T element = child as T;
                if (element != null && element.Name == name)
                {
                    return element;
                }
                element = child.GetChildObject<T>(name);
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }
    }
}
