/*
 * A node in a directory or workgroup tree that extends a deployment target with an LDAP path, a
 * DNS name, an item type and child items. IsSelected is nullable, so besides true and false it can
 * hold an unset state. Load-on-demand, workgroup and selection-callback values can be set only
 * from within the assembly.
 */
using APTAT.DeploymentCore.Directory;
using FAT.Application.Models.ModelBase;
using System;
using System.Collections.ObjectModel;
using FAT.Application.Extensions;

namespace FAT.Application.Models
{
    public class DirectoryItem : DeploymentItem, ISelectableTreeItem<DirectoryItem>, ISelectableItem
    {
        public string LdapPath { get; set; }

        public string DnsName { get; set; }

        public DirectoryItemType Type { get; set; }

        private ObservableCollection<DirectoryItem> _items;

        public ObservableCollection<DirectoryItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                // Only replacing the whole collection notifies here; adding to or removing from
                // the existing collection is reported by ObservableCollection itself.
                RaisePropertyChanged(@"Items");
            }
        }
        public bool IsLoadOnDemand { get; internal set; }
        public bool IsWorkgroup { get; internal set; }
        public bool? IsSelected { get; set; }
        public Action SelectionChangedAction { get; internal set; }
    }
}
