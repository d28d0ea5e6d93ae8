/*
 * Lets the user pick folders for a custom local scan in a lazily loaded RadTreeView with check
 * boxes. It raises host-supplied actions for the quick, full and custom scan buttons. Expanding a
 * node runs the view model's ExpandCommand, whose completion callback fills the node's children
 * and turns off further loading for it. Checks and unchecks go to CheckItemCommand and
 * UncheckItemCommand. _checkLevel remembers the level of the node the user checked, so automatic
 * checks on its ancestors are held at Indeterminate. Unlike the other views, this one doesn't set
 * its DataContext.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using FAT.Application.Models;
using Telerik.Windows.Controls;

namespace FAT.Application
{
    using Telerik.Windows;

    /// <summary>
    /// Interaction logic for StartLocalScanView.xaml
    /// </summary>
    public partial class StartLocalScanView : UserControl
    {
        public StartScanLocalViewModel ViewModel
        {
            // The hard cast throws if the DataContext is some other type; a null DataContext gives
            // null.
            get { return (StartScanLocalViewModel)this.DataContext; }
        }

        /// <summary>
        /// -1 means no user check is in progress; otherwise it is the Level of the node the user
        /// checked.
        /// </summary>
        private int _checkLevel = -1;
        /// <summary>
        /// One ToolTip shared by all scan buttons, attached on hover and removed on leave.
        /// </summary>
        private ToolTip _tooltip = new ToolTip();
        public StartLocalScanView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the host; while null, the button does nothing.
        /// </summary>
        public RoutedEventHandler QuickScanAction
        { get; set; }

        public RoutedEventHandler FullScanAction
        { get; set; }

        public RoutedEventHandler CustomScanAction
        { get; set; }

        private void OnLoadOnDemand(object sender, RadRoutedEventArgs e)
        {
            var item = e.OriginalSource as RadTreeViewItem;
            ViewModel.ExpandCommand.Execute(new ExpandCommandContext()
            {
                DirectoryItem = item.Item,
                TreeItem = item,
                Completed = OnExpandCompleted
            });
        }

        private void OnExpandCompleted(ExpandCommandContext context)
        {
            var item = (RadTreeViewItem)context.TreeItem;
            var directory = (FolderItem)context.DirectoryItem;
            item.ItemsSource = directory.Items;
            // Turning off load on demand stops ExpandCommand from running again when the node is
            // collapsed and expanded later.
            item.IsLoadOnDemandEnabled = false;
        }

        private void OnItemPrepared(object sender, RadTreeViewItemPreparedEventArgs e)
        {
            e.PreparedItem.Focusable = false;
        }

        private void OnChecked(object sender, RadRoutedEventArgs e)
        {
            var item = (RadTreeViewItem)e.OriginalSource;

            // Example: if the user checks a level-2 folder, _checkLevel is 2. A check at level 1
            // that the user didn't start is set to Indeterminate and never reaches
            // CheckItemCommand. Checks at level 2 or deeper pass through.
            if (!((RadTreeViewCheckEventArgs)e).IsUserInitiated && _checkLevel > -1 && item.Level < _checkLevel)
            {
                if (item.CheckState != System.Windows.Automation.ToggleState.Indeterminate)
                    item.CheckState = System.Windows.Automation.ToggleState.Indeterminate;

                return;
            }

            // The user's own Checked event resets the level, which ends the window in which
            // ancestor checks are held.
            if (((RadTreeViewCheckEventArgs)e).IsUserInitiated)
                _checkLevel = -1;
            
            ViewModel.CheckItemCommand.Execute(item.Item);
        }

        private void OnPreviewChecked(object sender, RadRoutedEventArgs e)
        {
            var item = (RadTreeViewItem)e.OriginalSource;

            // Only the first user check is recorded while no level is held.
            if (((RadTreeViewCheckEventArgs)e).IsUserInitiated && _checkLevel == -1)
                _checkLevel = item.Level;
        }

        private void OnUnchecked(object sender, RadRoutedEventArgs e)
        {
            var item = (RadTreeViewItem)e.OriginalSource;
            VerifyParents(item);
        }

        /// <summary>
        /// Walks upward from an unchecked node and sends each node on the way to
        /// UncheckItemCommand, including Indeterminate ancestors that still have checked children.
        /// An Indeterminate parent turns Off only when every RadTreeViewItem under it is Off. The
        /// walk stops at the root or at the first parent that isn't Indeterminate, and it always
        /// returns null.
        /// </summary>
        private RadTreeViewItem VerifyParents(RadTreeViewItem item)
        {
            if (item == null)
                return null;

            ViewModel.UncheckItemCommand.Execute(item.Item);

            var parentItem = item.ParentItem;
            if (parentItem != null && parentItem.CheckState == System.Windows.Automation.ToggleState.Indeterminate)
            {
                if (parentItem.ChildrenOfType<RadTreeViewItem>().All(a=>a.CheckState == System.Windows.Automation.ToggleState.Off))
                    parentItem.CheckState = System.Windows.Automation.ToggleState.Off;

                return VerifyParents(parentItem);
            }

            return null;
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            var button = sender as Button;
            // The tooltip is attached only if none is set; MouseLeave removes it, so it is present
            // only while the pointer is over the button.
            if (button.GetValue(StartScanView.ToolTipHelper.ToolTipProperty) == null)
                button.SetValue(StartScanView.ToolTipHelper.ToolTipProperty, _tooltip);
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            var button = sender as Button;
            button.SetValue(StartScanView.ToolTipHelper.ToolTipProperty, null);
        }

        private void OnFullClick(object sender, RoutedEventArgs e)
        {
            // Hands the click to the host's action with the original sender and arguments.
            FullScanAction?.Invoke(sender, e);
        }

        private void OnQuickClick(object sender, RoutedEventArgs e)
        {
            QuickScanAction?.Invoke(sender, e);
        }

        private void OnCustomClick(object sender, RoutedEventArgs e)
        {
            CustomScanAction?.Invoke(sender, e);
        }
    }
}
