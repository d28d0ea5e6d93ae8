/*
 * A WPF user control that turns its Loaded and Unloaded events into calls to ViewLoadedCommand and
 * ViewUnloadedCommand on its DataContext. If the DataContext is not a ViewModel, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;

namespace FAT.Application.Models
{
	public class BaseView : UserControl
	{
		public BaseView()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// DataContext is read when the event fires, so a context assigned after construction
			// is still used.
			var vm = DataContext as ViewModel;
			if (vm != null)
			{
				vm.ViewLoadedCommand.Execute(null);
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as ViewModel;
			if (vm != null)
			{
				vm.ViewUnloadedCommand.Execute(null);
			}
		}
	}
}
