/*
 * Stand-in for Telerik's RadTreeView and RadTreeViewItem: a WPF TreeView whose items can load their
 * children on demand and carry check boxes, optionally tri-state (a parent follows its children).
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadTreeView : TreeView
    {
        public static readonly RoutedEvent LoadOnDemandEvent = Register("LoadOnDemand");
        public static readonly RoutedEvent PreviewCheckedEvent = Register("PreviewChecked");
        public static readonly RoutedEvent CheckedEvent = Register("Checked");
        /// <summary>
        /// This stub has no PreviewUnchecked event, which Telerik's RadTreeView also has.
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent = Register("Unchecked");

        public static readonly DependencyProperty IsLoadOnDemandEnabledProperty = DependencyProperty.Register(
            "IsLoadOnDemandEnabled", typeof(bool), typeof(RadTreeView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsOptionElementsEnabledProperty = DependencyProperty.Register(
            "IsOptionElementsEnabled", typeof(bool), typeof(RadTreeView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTriStateModeProperty = DependencyProperty.Register(
            "IsTriStateMode", typeof(bool), typeof(RadTreeView), new PropertyMetadata(false));

        private static RoutedEvent Register(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadTreeView));
        }

        public bool IsLoadOnDemandEnabled
        {
            get { return (bool)GetValue(IsLoadOnDemandEnabledProperty); }
            set { SetValue(IsLoadOnDemandEnabledProperty, value); }
        }

        /// <summary>Shows a check box on every item.</summary>
        public bool IsOptionElementsEnabled
        {
            get { return (bool)GetValue(IsOptionElementsEnabledProperty); }
            set { SetValue(IsOptionElementsEnabledProperty, value); }
        }

        /// <summary>Checking an item checks its children; a parent is On, Off or Indeterminate by its children.</summary>
        public bool IsTriStateMode
        {
            get { return (bool)GetValue(IsTriStateModeProperty); }
            set { SetValue(IsTriStateModeProperty, value); }
        }

        public event EventHandler<RadRoutedEventArgs> LoadOnDemand
        {
            add { AddHandler(LoadOnDemandEvent, value); }
            remove { RemoveHandler(LoadOnDemandEvent, value); }
        }

        public event EventHandler<RadRoutedEventArgs> PreviewChecked
        {
            add { AddHandler(PreviewCheckedEvent, value); }
            remove { RemoveHandler(PreviewCheckedEvent, value); }
        }

        public event EventHandler<RadRoutedEventArgs> Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public event EventHandler<RadRoutedEventArgs> Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        public event EventHandler<RadTreeViewItemPreparedEventArgs> ItemPrepared;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((RadTreeViewItem)element).Prepare(this, null, item);
        }

        internal void OnItemPrepared(RadTreeViewItem item)
        {
            ItemPrepared?.Invoke(this, new RadTreeViewItemPreparedEventArgs(item));
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        public static readonly DependencyProperty IsLoadOnDemandEnabledProperty = DependencyProperty.Register(
            "IsLoadOnDemandEnabled", typeof(bool), typeof(RadTreeViewItem),
            new PropertyMetadata(false, (d, e) => { if (!(bool)e.NewValue) ((RadTreeViewItem)d).IsLoadingOnDemand = false; }));

        public static readonly DependencyProperty IsLoadingOnDemandProperty = DependencyProperty.Register(
            "IsLoadingOnDemand", typeof(bool), typeof(RadTreeViewItem), new PropertyMetadata(false));

        public static readonly DependencyProperty CheckStateProperty = DependencyProperty.Register(
            "CheckState", typeof(ToggleState), typeof(RadTreeViewItem),
            new FrameworkPropertyMetadata(ToggleState.Off, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadTreeViewItem)d).OnCheckStateChanged((ToggleState)e.NewValue)));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(RadTreeViewItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => d.SetCurrentValue(CheckStateProperty, ToState((bool?)e.NewValue))));

        private bool _userInitiated;
        private bool _settingChildren;

        static RadTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeViewItem), new FrameworkPropertyMetadata(typeof(RadTreeViewItem)));
        }

        /// <summary>The data item this container shows.</summary>
        public object Item { get; private set; }

        public bool IsLoadOnDemandEnabled
        {
            get { return (bool)GetValue(IsLoadOnDemandEnabledProperty); }
            set { SetValue(IsLoadOnDemandEnabledProperty, value); }
        }

        public bool IsLoadingOnDemand
        {
            get { return (bool)GetValue(IsLoadingOnDemandProperty); }
            set { SetValue(IsLoadingOnDemandProperty, value); }
        }

        public ToggleState CheckState
        {
            get { return (ToggleState)GetValue(CheckStateProperty); }
            set { SetValue(CheckStateProperty, value); }
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public RadTreeViewItem ParentItem
        {
            get { return ItemsControlFromItemContainer(this) as RadTreeViewItem; }
        }

        internal RadTreeView ParentTreeView
        {
            get
            {
                ItemsControl parent = ItemsControlFromItemContainer(this);
                while (parent is RadTreeViewItem) parent = ItemsControlFromItemContainer(parent);
                return parent as RadTreeView;
            }
        }

        /// <summary>0 for a root item.</summary>
        public int Level
        {
            get { return ParentItem == null ? 0 : ParentItem.Level + 1; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var checkBox = GetTemplateChild("PART_CheckBox") as CheckBox;
            if (checkBox != null)
                checkBox.Click += (s, e) => SetCheckState(CheckState == ToggleState.On ? ToggleState.Off : ToggleState.On, true);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((RadTreeViewItem)element).Prepare(ParentTreeView, this, item);
        }

        internal void Prepare(RadTreeView tree, RadTreeViewItem parent, object item)
        {
            Item = item;
            if (tree == null) return;
            if (tree.IsLoadOnDemandEnabled) SetCurrentValue(IsLoadOnDemandEnabledProperty, true);
            // A new child of a checked or unchecked parent takes its state in tri-state mode.
            if (tree.IsTriStateMode && parent != null && parent.CheckState != ToggleState.Indeterminate)
            {
                parent._settingChildren = true;
                try { SetCurrentValue(CheckStateProperty, parent.CheckState); }
                finally { parent._settingChildren = false; }
            }
            tree.OnItemPrepared(this);
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            if (IsLoadOnDemandEnabled)
            {
                IsLoadingOnDemand = true;
                RaiseEvent(new RadRoutedEventArgs(RadTreeView.LoadOnDemandEvent, this));
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (HasItems) IsLoadingOnDemand = false;
        }

        /// <summary>A change from a click on the item's own check box is the user's; every other change is not.</summary>
        private void SetCheckState(ToggleState state, bool userInitiated)
        {
            _userInitiated = userInitiated;
            try { SetCurrentValue(CheckStateProperty, state); }
            finally { _userInitiated = false; }
        }

        private void OnCheckStateChanged(ToggleState state)
        {
            bool user = _userInitiated;
            _userInitiated = false;
            SetCurrentValue(IsCheckedProperty, state == ToggleState.On ? true : state == ToggleState.Off ? (bool?)false : null);
            // PreviewChecked is raised only after CheckState has already changed, so handling it
            // cannot stop the check here, unlike Telerik, where handling PreviewChecked cancels
            // checking the item.
            if (state == ToggleState.On) RaiseCheck(RadTreeView.PreviewCheckedEvent, user);

            var tree = ParentTreeView;
            if (tree != null && tree.IsTriStateMode)
            {
                if (state != ToggleState.Indeterminate)
                {
                    _settingChildren = true;
                    try
                    {
                        foreach (var child in Children()) child.SetCurrentValue(CheckStateProperty, state);
                    }
                    finally { _settingChildren = false; }
                }
                var parent = ParentItem;
                if (parent != null && !parent._settingChildren) parent.FollowChildren();
            }

            if (state == ToggleState.On) RaiseCheck(RadTreeView.CheckedEvent, user);
            else if (state == ToggleState.Off) RaiseCheck(RadTreeView.UncheckedEvent, user);
        }

        private void FollowChildren()
        {
            var states = Children().Select(c => c.CheckState).Distinct().ToList();
            if (states.Count == 0) return;
            SetCurrentValue(CheckStateProperty, states.Count == 1 ? states[0] : ToggleState.Indeterminate);
        }

        private System.Collections.Generic.IEnumerable<RadTreeViewItem> Children()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var child = ItemContainerGenerator.ContainerFromIndex(i) as RadTreeViewItem;
                if (child != null) yield return child;
            }
        }

        private void RaiseCheck(RoutedEvent routedEvent, bool userInitiated)
        {
            RaiseEvent(new RadTreeViewCheckEventArgs(routedEvent, this, userInitiated));
        }

        private static ToggleState ToState(bool? value)
        {
            return value == true ? ToggleState.On : value == false ? ToggleState.Off : ToggleState.Indeterminate;
        }
    }

    public class RadTreeViewItemPreparedEventArgs : EventArgs
    {
        public RadTreeViewItemPreparedEventArgs(RadTreeViewItem preparedItem)
        {
            PreparedItem = preparedItem;
        }

        public RadTreeViewItem PreparedItem { get; private set; }
    }

    public class RadTreeViewCheckEventArgs : RadRoutedEventArgs
    {
        public RadTreeViewCheckEventArgs(RoutedEvent routedEvent, object source, bool isUserInitiated)
            : base(routedEvent, source)
        {
            IsUserInitiated = isUserInitiated;
        }

        public bool IsUserInitiated { get; private set; }
    }
}
