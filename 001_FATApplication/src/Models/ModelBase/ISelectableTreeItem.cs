/*
 * A tree node with a three-state selection and its child nodes.
 */
using System.Collections.ObjectModel;

namespace FAT.Application.Models.ModelBase
{
    public interface ISelectableTreeItem<T>
    {
        bool? IsSelected { get; }

        ObservableCollection<T> Items { get; }
    }
}
