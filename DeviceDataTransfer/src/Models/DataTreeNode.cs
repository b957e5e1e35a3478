using System;
using System.Collections.ObjectModel;
using System.Linq;
using DeviceDataTransfer.Helpers;
using Peldabex.UI.Presentation;

namespace DeviceDataTransfer.Models
{
    /// <summary>
    /// One node of a phone's data tree. A leaf holds the size of its data; a group's size is its
    /// children's. Selecting a node selects everything below it, and a group is selected while
    /// all its children are. Any change below raises the sizes on every node up to the root.
    /// </summary>
    public class DataTreeNode : ViewModelBase
    {
        public DataTreeNode(string name, string text)
        {
            this.Name = name;
            this.Text = text;
            this.Children = new ObservableCollection<DataTreeNode>();
        }

        public string Name { get; private set; }
        public string Text { get; private set; }
        public DataTreeNode Parent { get; private set; }
        public ObservableCollection<DataTreeNode> Children { get; private set; }

        public void AddChild(DataTreeNode child)
        {
            child.Parent = this;
            this.Children.Add(child);
        }

        private long datasize;
        public long DataSize
        {
            // Once a node has children, its stored datasize is ignored, and writing DataSize on it
            // only raises notifications. Example: children of 3 and 5 bytes give 8.
            get { return this.Children.Count == 0 ? this.datasize : this.Children.Sum(c => c.DataSize); }
            set
            {
                this.datasize = value;
                this.OnChanged();
            }
        }

        public string DataSizeStr
        {
            get { return CommonHelper.GetStringFromSize(this.DataSize); }
        }

        public long SelectedDataSize
        {
            get
            {
                if (this.Children.Count == 0)
                {
                    // A leaf counts only when selected. Example: leaves of 3 and 5 bytes with only
                    // the first selected give 3.
                    return this.IsSelected ? this.DataSize : 0;
                }
                return this.Children.Sum(c => c.SelectedDataSize);
            }
        }

        public string SelectedDataSizeStr
        {
            get { return CommonHelper.GetStringFromSize(this.SelectedDataSize); }
        }

        private bool isselected;
        public bool IsSelected
        {
            get { return this.isselected; }
            set
            {
                // SetSelected pushes the value down first. OnChanged then walks up, so each parent
                // sees its children already updated.
                this.SetSelected(value);
                this.OnChanged();
            }
        }

        private void SetSelected(bool value)
        {
            if (this.isselected != value)
            {
                this.isselected = value;
                this.RaisePropertyChanged("IsSelected");
            }
            // Always walks the whole subtree, even when this node already had the value, so a
            // partly ticked group becomes uniform.
            foreach (DataTreeNode child in this.Children)
            {
                child.SetSelected(value);
            }
        }

        private void OnChanged()
        {
            this.RaisePropertyChanged("DataSize");
            this.RaisePropertyChanged("DataSizeStr");
            this.RaisePropertyChanged("SelectedDataSize");
            this.RaisePropertyChanged("SelectedDataSizeStr");
            if (this.Parent != null)
            {
                this.Parent.OnChildChanged();
            }
        }

        private void OnChildChanged()
        {
            bool allselected = this.Children.All(c => c.IsSelected);
            // Set through the field rather than the IsSelected setter, so a parent that follows
            // its children does not push its value back down onto them.
            if (this.isselected != allselected)
            {
                this.isselected = allselected;
                this.RaisePropertyChanged("IsSelected");
            }
            this.OnChanged();
        }
    }
}
