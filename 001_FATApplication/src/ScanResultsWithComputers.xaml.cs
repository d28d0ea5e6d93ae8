/*
 * Tree list of scan results whose rows are threat items, some of them computers, bound to the main
 * window's MainViewModel. Selection changes in the list are mirrored into ViewModel.SelectedItems.
 * A click on a row makes that row the only selection. A double-click on a non-computer row outside
 * a checkbox opens the details dialog. Each load points the shared search control at the tree
 * list, and the first load also builds the context menu.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using FAT.Application.Extensions;
using FAT.Application.Messages;
using FAT.Application.Models;
using FAT.Application.Views;

using CheckBox = System.Windows.Controls.CheckBox;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for ScanResultsWithComputers.xaml
    /// </summary>
    public partial class ScanResultsWithComputers
    {
        public ScanResultsWithComputers()
        {
            InitializeComponent();

            // The main window's DataContext must already be set when this control is built;
            // otherwise ViewModel is null.
            DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        private MainViewModel ViewModel => DataContext as MainViewModel;

        private void treeList_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            foreach (IThreatInfoItem item in e.AddedItems)
                ViewModel.SelectedItems.Add(item);
            foreach (IThreatInfoItem item in e.RemovedItems)
                ViewModel.SelectedItems.Remove(item);

            // Assigns the edited collection back to its own property, so the setter runs once per
            // selection change.
            ViewModel.SelectedItems = ViewModel.SelectedItems;
        }

        private void treeList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as FrameworkElement;
            var item = originalSource?.DataContext as IThreatInfoItem;
            if (item != null)
            {
                // Clearing both the list and the view model's collection before reselecting leaves
                // the clicked row as the only selection, even when several rows were selected.
                treeList.SelectedItem = null;
                ViewModel.SelectedItems.Clear();

                treeList.SelectedItem = item;
            }
        }

        private void menu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            // The menu closes at once when none of its items' commands can execute, so a menu with
            // no usable action never stays open.
            if (!menu.Items.OfType<RadMenuItem>().Any(a => a.Command.CanExecute(null)))
                menu.IsOpen = false;
        }
        private void treeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as FrameworkElement;
            var checkBox = originalSource?.GetVisualParent<CheckBox>();
            var item = originalSource?.DataContext as IThreatInfoItem;
            // Double-clicks on computer rows or inside a checkbox are ignored, so quick checkbox
            // toggles don't open details.
            if (item != null && !item.IsComputer && checkBox == null)
                item_Click(sender, e);
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            var view = new ThreatDetailsWindow();
            view.Owner = System.Windows.Application.Current.MainWindow;
            view.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Points the shared search control at this tree list at every load.
            Messages.AppMessages.FilterMessages.Send(new Action<SearchUserControl>(a => a.Target = treeList));

            // The context menu is built only on the first load; later loads only resend the search
            // target.
            if (RadContextMenu.GetContextMenu(treeList) != null) return;
            var menu = new RadContextMenu { IconColumnWidth = 0, Width = 250};
            menu.Opened += menu_Opened;
            AutomationProperties.SetAutomationId(menu, "ScanResultsByComputersContextMenu");

            var detailsItem = new RadMenuItem();
            detailsItem.CreateDetailsHeader();
            detailsItem.Command = ViewModel.SelectCommand;
            detailsItem.Click += item_Click;
            AutomationProperties.SetAutomationId(detailsItem, "DetailsContextMenuItem");
            detailsItem.SetVisibilityBinding();
            menu.Items.Add(detailsItem);
            RadContextMenu.SetContextMenu(treeList, menu);
        }

        private void treeList_DistinctValuesLoading(object sender, GridViewDistinctValuesLoadingEventArgs e)
        {
            // The status filter always offers these five statuses, not the values found in the
            // loaded rows.
            e.ItemsSource = new[]
            {
                new ScanStatus(ScanStatusEnum.InProgress),
                new ScanStatus(ScanStatusEnum.Canceled),
                new ScanStatus(ScanStatusEnum.Completed),
                new ScanStatus(ScanStatusEnum.Failed),
                new ScanStatus(ScanStatusEnum.Offline)
            };
        }

        private void treeList_RowIsExpandedChanged(object sender, RowEventArgs e)
        {
            // Expanding or collapsing a row scrolls that row into view.
            treeList.ScrollIntoView(e.Row.DataContext);
        }
    }
}
