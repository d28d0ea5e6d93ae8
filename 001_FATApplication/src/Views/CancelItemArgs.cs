/*
 * Argument of the TextEntryListView add and remove commands: the entry or entries, and a Cancel
 * flag the command sets to refuse them.
 */
namespace FAT.Application.Views
{
    public class CancelItemArgs : System.ComponentModel.CancelEventArgs
    {
        public object Item { get; set; }
    }
}
