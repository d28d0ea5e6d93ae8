/*
 * An item with a three-state selection (null: partly selected).
 */
namespace FAT.Application.Models.ModelBase
{
    public interface ISelectableItem
    {
        bool? IsSelected { get; set; }
    }
}
