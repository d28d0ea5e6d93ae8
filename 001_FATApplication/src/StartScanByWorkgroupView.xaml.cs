/*
 * Code-behind for the workgroup picker tree. Nodes load their children on demand through the view
 * model's ExpandCommand, whose Completed callback binds the loaded items and turns off further
 * loading for that node. Check-state changes are forwarded to CheckItemCommand or
 * UncheckItemCommand. Computers are leaves, and the root expands itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FAT.Application.Extensions;
using FAT.Application.Models;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace FAT.Application
{
    public partial class StartScanByWorkgroupView : UserControl
    {
        #region Constructors & Destructors

        public StartScanByWorkgroupView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Casts DataContext, so the view must be given a StartScanWorkgroupViewModel before any
        /// handler that uses ViewModel runs.
        /// </summary>
        public StartScanWorkgroupViewModel ViewModel
        {
            get { return (StartScanWorkgroupViewModel) DataContext; }
        }

        #endregion

        #region Event Handlers

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            text.DelayedFocus();
        }

        private void OnLoadOnDemand(object sender, RadRoutedEventArgs e)
        {
            var item = e.OriginalSource as RadTreeViewItem;
            var directoryItem = item.Item as DirectoryItem;
            var context = new ExpandCommandContext
            {
                DirectoryItem = directoryItem,
                TreeItem = item,
                Completed = OnExpandCompleted
            };

            // A workgroup node's first load request only marks the node and clears the loading
            // indicator, without fetching anything. Later requests for it, and requests for every
            // other node, go to ExpandCommand.
            if (!directoryItem.IsLoadOnDemand && directoryItem.IsWorkgroup)
            {
                directoryItem.IsLoadOnDemand = true;
                item.IsLoadingOnDemand = false;

                return;
            }
            ViewModel.ExpandCommand.Execute(context);
        }

        private void OnExpandCompleted(ExpandCommandContext context)
        {
            var item = (RadTreeViewItem) context.TreeItem;
            var directoryItem = (DirectoryItem) context.DirectoryItem;

            // Binds the fetched children and disables load-on-demand, so the node is not fetched
            // again when it is collapsed and reopened.
            item.ItemsSource = directoryItem.Items;
            item.IsLoadOnDemandEnabled = false;
        }

        private void OnItemPrepared(object sender, RadTreeViewItemPreparedEventArgs e)
        {
            var directoryItem = (DirectoryItem) e.PreparedItem.Item;
            // Nodes are not focusable, computers never load children, and expanding the root here
            // starts its load at once.
            e.PreparedItem.Focusable = false;
            if (directoryItem.Type == DirectoryItemType.Computer)
            {
                e.PreparedItem.IsLoadOnDemandEnabled = false;
            }
            else if (directoryItem.Type == DirectoryItemType.Root)
            {
                e.PreparedItem.IsExpanded = true;
            }
        }

        /// <summary>
        /// OnChecked and OnUnchecked both decide by the item's current CheckState rather than by
        /// which event fired, so either event sends the command that matches the box.
        /// </summary>
        private void OnChecked(object sender, RadRoutedEventArgs e)
        {
            var item = (RadTreeViewItem)e.OriginalSource;
            if (item.CheckState == System.Windows.Automation.ToggleState.On)
            {
                ViewModel.CheckItemCommand.Execute(item.Item);
            }
            else
            {
                ViewModel.UncheckItemCommand.Execute(item.Item);
            }
        }

        private void OnUnchecked(object sender, RadRoutedEventArgs e)
        {
            var item = (RadTreeViewItem) e.OriginalSource;
            if (item.CheckState == System.Windows.Automation.ToggleState.On)
            {
                ViewModel.CheckItemCommand.Execute(item.Item);
            }
            else
            {
                ViewModel.UncheckItemCommand.Execute(item.Item);
            }
        }
        #endregion
    }
}
