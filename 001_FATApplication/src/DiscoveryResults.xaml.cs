/*
 * Keeps a tri-state "select all" value in step with the rows selected in a Telerik tree list of
 * discovered deployment targets. The view shares the main window's view model, and outside design
 * mode SelectAll is two-way bound to its SelectDiscoveryResults property. Setting SelectAll to
 * true or false rewrites every target's IsSelected and the grid selection. User selection changes
 * recompute SelectAll as true, false or null and push it to the source. A flag mutes the selection
 * handler during the bulk rewrite, so the two paths don't feed each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;

using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using Telerik.Windows;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for DiscoveryResults.xaml
    /// </summary>
    public partial class DiscoveryResults
    {
        /// <summary>
        /// Null when the DataContext isn't a MainViewModel; the handlers below dereference it
        /// without checking.
        /// </summary>
        private Models.MainViewModel ViewModel
        {
            get
            {
                return this.DataContext as Models.MainViewModel;
            }
        }

        /// <summary>
        /// Nullable so the header check box can show a mixed state; defaults to false.
        /// </summary>
        public static readonly DependencyProperty SelectAllProperty = DependencyProperty.Register(
         "SelectAll", typeof(bool?), typeof(DiscoveryResults), new PropertyMetadata(false, OnSelectAllChanged));

        public bool? SelectAll
        {
            get
            {
                return (bool?)this.GetValue(SelectAllProperty);
            }
            set
            {
                this.SetValue(SelectAllProperty, value);
            }
        }
        /// <summary>
        /// True only while OnSelectAllChanged rewrites the grid selection, so
        /// treeList_SelectionChanged ignores the events that rewrite raises.
        /// </summary>
        private bool _lockSelections = false;

        private static void OnSelectAllChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DiscoveryResults view = obj as DiscoveryResults;
            var selectAll = e.NewValue as bool?;
            // Null is the mixed state and changes nothing; only true or false start a bulk update.
            if (selectAll != null)
            {
                view._lockSelections = true;
                // Clearing first means true rebuilds the selection from scratch and false leaves
                // the grid empty.
                view.treeList.SelectedItems.Clear();

                if (selectAll.Value)
                {
                    foreach (var item in view.ViewModel.DiscoveryResults)
                    {
                        item.IsSelected = true;
                        view.treeList.SelectedItems.Add(item);
                    }
                }
                else
                {
                    foreach (var item in view.ViewModel.DiscoveryResults)
                        item.IsSelected = false;
                }

                view._lockSelections = false;
            }
        }

        private void treeList_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            if (this._lockSelections) return;

            foreach (DeploymentTarget item in e.AddedItems)
                item.IsSelected = true;

            foreach (DeploymentTarget item in e.RemovedItems)
                item.IsSelected = false;

            // Example: with 5 targets, 2 selected gives null, 0 gives false and 5 gives true.
            var count = ViewModel.DiscoveryResults.Count(a => a.IsSelected);
            SelectAll = count == 0 ? false : (count == ViewModel.DiscoveryResults.Count ? true : (bool?)null);

            // Pushes the recomputed value to SelectDiscoveryResults at once.
            BindingExpression be = BindingOperations.GetBindingExpression(this, SelectAllProperty);
            be.UpdateSource();
        }

        public DiscoveryResults()
        {
            InitializeComponent();
            this.DataContext = System.Windows.Application.Current.MainWindow.DataContext;


            // The binding is skipped in the designer, so SelectAll keeps its default there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Binding binding = new Binding("SelectDiscoveryResults");
                binding.Mode = BindingMode.TwoWay;
                BindingOperations.SetBinding(this, SelectAllProperty, binding);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Sends a filter message whose Target is this view's tree list.
            Messages.AppMessages.FilterMessages.Send((a) => a.Target = this.treeList);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox check = e.OriginalSource as CheckBox;
            var parent = check.GetVisualParent<GridViewCell>();
            // Acting only while the pointer is over the cell keeps check changes from code or
            // bindings from changing row selection.
            if (parent != null && parent.IsMouseOver)
                parent.ParentRow.IsSelected = check.IsChecked.GetValueOrDefault();
        }
    }
}
