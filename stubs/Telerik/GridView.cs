/*
 * Stand-in for Telerik's grid family (GridViewDataControl, RadTreeListView, rows, cells, data
 * column, table definition, event args): a WPF DataGrid; the tree list shows the rows of expanded
 * items under their parent, with an expander in the row header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewDataControl : DataGrid
    {
        public static new readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(EventHandler<SelectionChangeEventArgs>), typeof(GridViewDataControl));

        /// <summary>
        /// Read-only is the default here. Telerik's grid lets cells be edited unless IsReadOnly is
        /// set to true.
        /// </summary>
        static GridViewDataControl()
        {
            // Rows are shown, not edited, added or deleted (a DataGrid would otherwise offer all three).
            IsReadOnlyProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(true));
        }

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event EventHandler<RowEventArgs> RowIsExpandedChanged;

        /// <summary>Declared for handlers; this stand-in has no column filter pop-up, which is what raises it.</summary>
#pragma warning disable CS0067
        public event EventHandler<GridViewDistinctValuesLoadingEventArgs> DistinctValuesLoading;
#pragma warning restore CS0067

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseEvent(new SelectionChangeEventArgs(SelectionChangedEvent, this, e.RemovedItems, e.AddedItems));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected void OnRowIsExpandedChanged(RowEventArgs e)
        {
            RowIsExpandedChanged?.Invoke(this, e);
        }
    }

    public class GridViewRow : DataGridRow
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded", typeof(bool), typeof(GridViewRow), new PropertyMetadata(false, OnIsExpandedChanged));

        private RadTreeListView _owner;
        private ToggleButton _expander;

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        internal void ShowExpander(RadTreeListView owner, int level, bool expandable, bool expanded)
        {
            _owner = null;
            if (_expander == null)
            {
                _expander = new ToggleButton { Width = 16, Focusable = false };
                _expander.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsExpanded") { Source = this, Mode = BindingMode.TwoWay });
            }
            _expander.Margin = new Thickness(level * 16, 0, 0, 0);
            _expander.Visibility = expandable ? Visibility.Visible : Visibility.Hidden;
            SetCurrentValue(IsExpandedProperty, expanded);
            _expander.Content = expanded ? "-" : "+";
            Header = _expander;
            _owner = owner;
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var row = (GridViewRow)d;
            if (row._expander != null) row._expander.Content = (bool)e.NewValue ? "-" : "+";
            if (row._owner != null) row._owner.OnRowExpandedChanged(row);
        }
    }

    public class GridViewCell : ContentControl
    {
        public GridViewRow ParentRow
        {
            get { return this.GetVisualParent<GridViewRow>(); }
        }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; private set; }
    }

    public class GridViewDistinctValuesLoadingEventArgs : EventArgs
    {
        public IEnumerable ItemsSource { get; set; }
    }
}

namespace Telerik.Windows.Controls.TreeListView
{
    /// <summary>Where an item's child rows come from: a binding evaluated on the item.</summary>
    public class TreeListViewTableDefinition
    {
        public BindingBase ItemsSource { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(RoutedEvent routedEvent, object source, IList removedItems, IList addedItems)
            : base(routedEvent, source)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    /// <summary>Column showing DataMemberBinding as text, or its CellTemplate, inside a GridViewCell.</summary>
    public class GridViewDataColumn : DataGridTemplateColumn
    {
        private Binding _dataMemberBinding;

        public Binding DataMemberBinding
        {
            get { return _dataMemberBinding; }
            set
            {
                _dataMemberBinding = value;
                if (value != null && value.Path != null) SortMemberPath = value.Path.Path;
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement content;
            if (CellTemplate == null && CellTemplateSelector == null && DataMemberBinding != null)
            {
                var text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
                content = text;
            }
            else content = base.GenerateElement(cell, dataItem);
            return new GridViewCell { Content = content };
        }

        /// <summary>
        /// Editing gives the same display element, so no editor ever appears. Telerik's data column
        /// opens an editor, a text box by default.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }

    /// <summary>
    /// Grid of the ItemsSource items; with a child table definition each item's children (its
    /// binding evaluated on the item) are listed under it while it is expanded.
    /// </summary>
    public class RadTreeListView : GridViewDataControl
    {
        private readonly ObservableCollection<TreeListViewTableDefinition> _childTableDefinitions =
            new ObservableCollection<TreeListViewTableDefinition>();

        private readonly HashSet<object> _expanded = new HashSet<object>();
        private readonly Dictionary<object, int> _levels = new Dictionary<object, int>();
        private readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        private readonly FrameworkElement _evaluator = new FrameworkElement();
        private IEnumerable _roots;
        private ObservableCollection<object> _rows;
        private bool _refreshQueued;

        static RadTreeListView()
        {
            // Once a child table definition exists, coercion replaces the assigned collection with
            // the flattened row list. Reading ItemsSource back then gives those rows, not the
            // assigned roots. In Telerik, ItemsSource reads back as it was set.
            ItemsSourceProperty.OverrideMetadata(typeof(RadTreeListView), new FrameworkPropertyMetadata(
                (PropertyChangedCallback)null, (d, value) => ((RadTreeListView)d).Flatten((IEnumerable)value)));
        }

        public RadTreeListView()
        {
            _childTableDefinitions.CollectionChanged += (s, e) => CoerceValue(ItemsSourceProperty);
        }

        public ObservableCollection<TreeListViewTableDefinition> ChildTableDefinitions
        {
            get { return _childTableDefinitions; }
        }

        private IEnumerable Flatten(IEnumerable roots)
        {
            _roots = roots;
            Unwatch();
            if (roots == null || ChildTableDefinitions.Count == 0)
            {
                _rows = null;
                return roots;
            }
            _rows = new ObservableCollection<object>(Build());
            return _rows;
        }

        private List<object> Build()
        {
            Unwatch();
            _levels.Clear();
            var rows = new List<object>();
            Watch(_roots);
            foreach (var root in _roots) Add(rows, root, 0);
            return rows;
        }

        private void Add(List<object> rows, object item, int level)
        {
            rows.Add(item);
            _levels[item] = level;
            var children = ChildrenOf(item);
            Watch(children);
            if (children != null && _expanded.Contains(item))
                foreach (var child in children) Add(rows, child, level + 1);
        }

        private IEnumerable ChildrenOf(object item)
        {
            var binding = ChildTableDefinitions[0].ItemsSource;
            if (binding == null) return null;
            _evaluator.DataContext = item;
            BindingOperations.SetBinding(_evaluator, TagProperty, binding);
            var children = _evaluator.Tag as IEnumerable;
            BindingOperations.ClearBinding(_evaluator, TagProperty);
            return children;
        }

        private void Watch(IEnumerable collection)
        {
            var notifying = collection as INotifyCollectionChanged;
            if (notifying == null) return;
            notifying.CollectionChanged += QueueRefresh;
            _watched.Add(notifying);
        }

        private void Unwatch()
        {
            foreach (var notifying in _watched) notifying.CollectionChanged -= QueueRefresh;
            _watched.Clear();
        }

        // Coalesces a burst of collection changes (from any thread) into one refresh on the UI thread.
        private void QueueRefresh(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_refreshQueued) return;
            _refreshQueued = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _refreshQueued = false;
                Refresh();
            }));
        }

        /// <summary>Brings the shown rows in line with the items, keeping rows (and their selection) that stay.</summary>
        private void Refresh()
        {
            if (_rows == null) return;
            var rows = Build();
            for (int i = 0; i < rows.Count; i++)
            {
                if (i < _rows.Count && Equals(_rows[i], rows[i])) continue;
                int found = -1;
                for (int j = i + 1; j < _rows.Count && found < 0; j++)
                    if (Equals(_rows[j], rows[i])) found = j;
                if (found < 0) _rows.Insert(i, rows[i]);
                else for (int j = found - 1; j >= i; j--) _rows.RemoveAt(j);
            }
            while (_rows.Count > rows.Count) _rows.RemoveAt(_rows.Count - 1);

            foreach (var item in rows)
            {
                var row = ItemContainerGenerator.ContainerFromItem(item) as GridViewRow;
                if (row != null) PrepareRow(row, item);
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var row = element as GridViewRow;
            if (row != null && _rows != null) PrepareRow(row, item);
        }

        private void PrepareRow(GridViewRow row, object item)
        {
            int level;
            _levels.TryGetValue(item, out level);
            var children = ChildrenOf(item);
            row.ShowExpander(this, level, children != null && children.Cast<object>().Any(), _expanded.Contains(item));
        }

        internal void OnRowExpandedChanged(GridViewRow row)
        {
            if (row.IsExpanded) _expanded.Add(row.Item);
            else _expanded.Remove(row.Item);
            Refresh();
            OnRowIsExpandedChanged(new RowEventArgs(row));
        }
    }
}
