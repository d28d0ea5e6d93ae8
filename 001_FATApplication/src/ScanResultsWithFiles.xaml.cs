/*
 * Shows scan findings in a tree list and mirrors the grid's selection into the shared view model's
 * SelectedItems. It opens a modal ThreatDetailsWindow for a finding. A mouse press on a row clears
 * the selection and selects only that finding, so later actions work on one item. The Details
 * context menu is built once on first load. It runs SelectCommand, opens the dialog, and closes
 * itself at once when its command can't execute. Loading also sends the tree list as the target of
 * a filter message.
 */
using FAT.Application.Extensions;
using FAT.Application.Models;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for ScanResultsWithFiles.xaml
    /// </summary>
    public partial class ScanResultsWithFiles
    {
        private Models.MainViewModel ViewModel
        {
            get
            {
                return this.DataContext as Models.MainViewModel;
            }
        }

        public ScanResultsWithFiles()
        {
            InitializeComponent();
            this.DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        private void treeList_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            // Added and removed rows are applied one by one, so the view model list matches the
            // grid after every change.
            foreach (IThreatInfoItem item in e.AddedItems)
                ViewModel.SelectedItems.Add(item);

            foreach (IThreatInfoItem item in e.RemovedItems)
                ViewModel.SelectedItems.Remove(item);

            // Runs the property setter again with the same instance after the in-place edits.
            ViewModel.SelectedItems = ViewModel.SelectedItems;
        }

        private void treeList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            var threat = fe?.DataContext as IThreatInfoItem;

            if (threat != null)
            {
                // Clearing both the grid and the view model list before selecting makes a press on
                // an already selected finding still end with it as the only selection.
                treeList.SelectedItem = null;
                this.ViewModel.SelectedItems.Clear();
                treeList.SelectedItem = threat;
            }
        }

        private void menu_Opened(object sender, RoutedEventArgs e)
        {
            RadContextMenu menu = sender as RadContextMenu;

            //Check to see if the contextmenu can open based on CanExecute of the items in the ctxmenu
            if (!(menu.Items.OfType<RadMenuItem>().Any(a => a.Command.CanExecute(null))))
                menu.IsOpen = false;
        }

        private void treeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            CheckBox check = fe?.GetVisualParent<CheckBox>();
            var threat = fe?.DataContext as IThreatInfoItem;
            // Double clicks on computer rows or inside a check box don't open details, so toggling
            // a check box quickly never shows the dialog.
            if (threat != null && !threat.IsComputer && check == null)
                this.item_Click(sender, e);
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            var w = new ThreatDetailsWindow();
            // Owning the dialog by the main window keeps it above that window; ShowDialog blocks
            // until it closes.
            w.Owner = System.Windows.Application.Current.MainWindow;
            w.ShowDialog();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Messages.AppMessages.FilterMessages.Send((a) => a.Target = this.treeList);

            if (RadContextMenu.GetContextMenu(treeList) != null)
                return;

            RadContextMenu menu = new RadContextMenu();
            menu.IconColumnWidth = 0;
            menu.Width = 160;
            menu.Opened += this.menu_Opened;

            System.Windows.Automation.AutomationProperties.SetAutomationId(menu, "ScanResultsContextMenu");
            RadMenuItem item = new RadMenuItem();

            item.CreateDetailsHeader();
            item.Command = this.ViewModel.SelectCommand;
            item.Click += item_Click;
            System.Windows.Automation.AutomationProperties.SetAutomationId(item, "DetailsContextMenuItem");

            item.SetVisibilityBinding();

            menu.Items.Add(item);
            RadContextMenu.SetContextMenu(treeList, menu);
        }

        private void treeList_RowIsExpandedChanged(object sender, RowEventArgs e)
        {
            // Scrolls the row that was expanded or collapsed into view.
            treeList.ScrollIntoView(e.Row.DataContext);
        }
    }
}
