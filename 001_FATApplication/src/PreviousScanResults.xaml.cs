/*
 * Lists earlier scan operations in a tree list and opens a chosen scan's details through the
 * shared view model's OpenPreviousScanDetailsCommand. A mouse press selects the row under the
 * pointer. A double click or the Details context-menu item then runs the command for that scan.
 * The context menu is built in code on first load and kept on later loads. Hyperlinks in the view
 * open their URI outside the application.
 */
using FAT.Application.Extensions;
using FAT.Application.Models;

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for PreviousScanResults.xaml
    /// </summary>
    public partial class PreviousScanResults
    {
        private Models.MainViewModel ViewModel
        {
            get
            {
                return this.DataContext as Models.MainViewModel;
            }
        }

        public PreviousScanResults()
        {
            InitializeComponent();
            this.DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        private void treeList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            FrameworkContentElement fce = e.OriginalSource as FrameworkContentElement;
            // The clicked element may be a content element such as a text run rather than a
            // FrameworkElement, hence both casts. Clicks outside any scan leave the selection as
            // it is.
            var scanOperation = fe?.DataContext as IScanOperation ?? fce?.DataContext as IScanOperation;

            if (scanOperation != null)
                treeList.SelectedItem = scanOperation;
        }

        private void treeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            FrameworkContentElement fce = e.OriginalSource as FrameworkContentElement;

            var scanOperation = fe?.DataContext as IScanOperation ?? fce?.DataContext as IScanOperation;

            if (scanOperation != null)
            {
                ViewModel.OpenPreviousScanDetailsCommand.Execute(scanOperation);
            }
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            // The selected row is the one the mouse-down handler picked under the pointer; it may
            // be null if nothing is selected.
            var item = treeList.SelectedItem as IScanOperation;
            ViewModel.OpenPreviousScanDetailsCommand.Execute(item);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once for a control, so this check keeps a single menu.
            if (RadContextMenu.GetContextMenu(treeList) != null)
                return;

            RadContextMenu menu = new RadContextMenu();
            // A zero icon column width leaves no space for menu icons.
            menu.IconColumnWidth = 0;
            menu.Width = 250;

            // The automation ids give UI automation a stable way to find the menu and its item.
            System.Windows.Automation.AutomationProperties.SetAutomationId(menu, "ScanResultsByComputersContextMenu");
            RadMenuItem item = new RadMenuItem();

            item.CreateDetailsHeader();
            item.Command = this.ViewModel.OpenPreviousScanDetailsCommand;
            item.Click += item_Click;
            System.Windows.Automation.AutomationProperties.SetAutomationId(item, "DetailsContextMenuItem");
            item.SetVisibilityBinding();

            menu.Items.Add(item);

            RadContextMenu.SetContextMenu(treeList, menu);
        }


        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // With the shell starting the URI, the system's handler for that link opens it.
            // Marking the event handled stops WPF from navigating as well.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
