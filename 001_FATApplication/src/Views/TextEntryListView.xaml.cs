/*
 * A text-entry control that lets the user type a value, add it to a list, and remove selected
 * entries or all entries. The list changes themselves are left to bound commands. Add and remove
 * requests are wrapped in CancelItemArgs and passed to AddCommand, RemoveCommand or
 * RemoveAllCommand. The control itself only clears the input, scrolls, toggles the Remove All
 * button and moves focus. ItemsSource feeds a CollectionViewSource held in the layout resources. A
 * tooltip about accepted host and address formats is shown while the pointer is over the input
 * box.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace FAT.Application.Views
{
    public partial class TextEntryListView
    {
        /// <summary>
        /// A single tooltip is created on first hover and reused. It is opened and closed by hand
        /// in the mouse handlers and in AddButton_Click.
        /// </summary>
        private ToolTip tooltip;

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate",
                                                                                                     typeof(DataTemplate),
                                                                                                     typeof(TextEntryListView),
                                                                                                     new PropertyMetadata(null, ItemTemplatePropertyChangedCallback));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
                                                                                                    typeof(object),
                                                                                                    typeof(TextEntryListView),
                                                                                                    new PropertyMetadata(null, ItemsSourcePropertyChangedCallback));

        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand",
                                                                                                   typeof(ICommand),
                                                                                                   typeof(TextEntryListView));

        public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register("RemoveCommand",
                                                                                                      typeof(ICommand),
                                                                                                      typeof(TextEntryListView));

        public static readonly DependencyProperty RemoveAllCommandProperty = DependencyProperty.Register("RemoveAllCommand",
                                                                                                         typeof(ICommand),
                                                                                                         typeof(TextEntryListView));

        private static void ItemTemplatePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textListView = (TextEntryListView)d;
            textListView.ItemsList.ItemTemplate = (DataTemplate)e.NewValue;
        }

        /// <summary>
        /// The new source is given to the CollectionViewSource stored under the key
        /// "CollectionViewSource". The CollectionChanged subscription moves from the old collection
        /// to the new one, so a replaced collection no longer drives selection or the Remove All
        /// button. A source that does not implement INotifyCollectionChanged is still shown but
        /// never triggers those updates.
        /// </summary>
        private static void ItemsSourcePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textListView = (TextEntryListView)d;
            var viewSource = ((CollectionViewSource)textListView.LayoutRoot.Resources["CollectionViewSource"]);
            viewSource.Source = e.NewValue;

            var oldItemCollection = e.OldValue as INotifyCollectionChanged;
            if (oldItemCollection != null)
            {
                oldItemCollection.CollectionChanged -= textListView.SourceCollectionChanged;
            }

            var newItemCollection = e.NewValue as INotifyCollectionChanged;
            if (newItemCollection != null)
            {
                newItemCollection.CollectionChanged += textListView.SourceCollectionChanged;
            }
        }

        /// <summary>
        /// On Add, only the first new item is selected, even when several arrive in one event, and
        /// Remove All is enabled. Every other action, such as Remove, Replace, Move or Reset, can
        /// only disable Remove All when the list is empty; it never enables it again.
        /// </summary>
        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ItemsList.SelectedItem = e.NewItems[0];
                RemoveAllButton.IsEnabled = true;
            }
            else
            {
                if (!ItemsList.HasItems)
                    RemoveAllButton.IsEnabled = false;
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ICommand AddCommand
        {
            get { return (ICommand)GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }

        public ICommand RemoveCommand
        {
            get { return (ICommand)GetValue(RemoveCommandProperty); }
            set { SetValue(RemoveCommandProperty, value); }
        }

        public ICommand RemoveAllCommand
        {
            get { return (ICommand)GetValue(RemoveAllCommandProperty); }
            set { SetValue(RemoveAllCommandProperty, value); }
        }

        /// <summary>
        /// Return in the input box and Delete in the list reuse the Add and Remove click handlers.
        /// </summary>
        public TextEntryListView()
        {
            InitializeComponent();

            AddButton.Click += AddButton_Click;
            RemoveButton.Click += RemoveButton_Click;
            RemoveAllButton.Click += RemoveAllButton_Click;
            InputTextBox.KeyDown += InputTextBox_KeyDown;

            InputTextBox.MouseEnter += InputTextBox_MouseEnter;
            InputTextBox.MouseLeave += InputTextBox_MouseLeave;
            ItemsList.KeyDown += ItemsList_KeyDown;
        }

        private void InputTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (tooltip != null && tooltip.IsOpen)
                tooltip.IsOpen = false;
        }

        private void InputTextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            var content = @"Note: The following templates of IP addresses or hostnames are allowed (for example).
IP             : 10.0.0.1
IP Range  : 10.0.0.1-10.0.0.5
IP Subnet : 10.0.0.0/24 -or- 10.0.0.0/255.255.255.0
Computer Name: HomeComputer";

            // The content is fixed, so it is set only when the tooltip is first created. Placement
            // is reapplied on every hover: below the input box, offset by 2 pixels.
            if (tooltip == null)
                tooltip = new ToolTip { Content = content };
            tooltip.VerticalOffset = 2;
            tooltip.PlacementTarget = InputTextBox;
            tooltip.Placement = PlacementMode.Bottom;
            if (!tooltip.IsOpen)
                tooltip.IsOpen = true;
        }

        private void ListLoaded(object sender, RoutedEventArgs e)
        {
            Action focusAction = () =>
                {
                    Keyboard.Focus(InputTextBox);
                    InputTextBox.Focus();
                };
            // Focus is posted rather than set directly, so it takes effect after the current
            // Loaded handling returns. Remove All is enabled here only if items already exist;
            // otherwise it keeps its current state.
            Dispatcher.BeginInvoke(focusAction);
            if (ItemsList.HasItems)
                RemoveAllButton.IsEnabled = true;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (tooltip != null && tooltip.IsOpen)
                tooltip.IsOpen = false;
            // TextBox.Text updates its bound source on lost focus by default, and a click or Enter
            // can arrive before that happens. Pushing the value here keeps the bound source in
            // step with the text being added. The expression is null when Text is not bound.
            var bindingExpression = InputTextBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
                bindingExpression.UpdateSource();
            // The command may set Cancel to keep the typed text. It may also replace Item, and the
            // replaced value is what gets scrolled into view.
            var cancelArgs = new CancelItemArgs
                {
                    Item = InputTextBox.Text,
                    Cancel = false
                };
            // If AddCommand is null or CanExecute returns false, nothing is added, but Cancel
            // stays false. The input is therefore cleared anyway: typed "x" with no command still
            // leaves an empty box.
            if (AddCommand != null && AddCommand.CanExecute(cancelArgs))
                AddCommand.Execute(cancelArgs);

            if (!cancelArgs.Cancel)
            {
                InputTextBox.Text = string.Empty;
                ItemsList.ScrollIntoView(cancelArgs.Item);
            }
            InputTextBox.Focus();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // ToList copies the selection before the command runs. The command can then remove
            // those items from the source without changing the list it was given. With nothing
            // selected, the command receives an empty list.
            var itemsToDelete = from object selectedItem in ItemsList.SelectedItems
                                select selectedItem;

            var cancelArgs = new CancelItemArgs { Item = itemsToDelete.ToList(), Cancel = false };
            if (RemoveCommand != null && RemoveCommand.CanExecute(cancelArgs))
                RemoveCommand.Execute(cancelArgs);
            InputTextBox.Focus();
        }

        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Items is what ItemsList currently holds, not the ItemsSource object itself. Cancel
            // is not read after either remove command.
            var itemsToDelete = from object selectedItem in ItemsList.Items
                                select selectedItem;

            var cancelArgs = new CancelItemArgs { Item = itemsToDelete.ToList(), Cancel = false };
            if (RemoveAllCommand != null && RemoveAllCommand.CanExecute(cancelArgs))
                RemoveAllCommand.Execute(cancelArgs);
            InputTextBox.Focus();
        }

        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddButton_Click(this, new RoutedEventArgs());
            }
        }

        private void ItemsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveButton_Click(this, new RoutedEventArgs());
            }
        }
    }
}
