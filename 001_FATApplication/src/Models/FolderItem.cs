using System.Collections.ObjectModel;

namespace FAT.Application.Models
{
    /// <summary>
    /// A drive or folder of the custom-scan tree. Items stays null until the node is expanded and
    /// its sub-folders are loaded; a folder without sub-folders then gets an empty collection.
    /// </summary>
    public class FolderItem : DomainObject
    {
        private ObservableCollection<FolderItem> _items;
        private bool _isChecked;

        public FolderItem(string path, string name)
        {
            Path = path;
            Name = name;
        }

        public string Path { get; private set; }

        public string Name { get; private set; }

        public ObservableCollection<FolderItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(@"Items");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(@"IsChecked");
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
