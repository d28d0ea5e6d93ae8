/*
 * Borderless result window whose links open in the system's default handler. Each time it is
 * activated, it first restores a minimised main window. It then closes one open popup and places
 * itself centred just above the element that GetVisual returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;
using FAT.Application.Helpers;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for ScanResultWindow.xaml
    /// </summary>
    public partial class ScanResultWindow
    {
        public ScanResultWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Optional; when it is null or returns null, activation leaves the position unchanged.
        /// </summary>
        public Func<FrameworkElement> GetVisual { get; set; }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override async void OnActivated(EventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                // Awaited at ContextIdle, so the main window is restored after pending dispatcher
                // work and before positioning.
                await this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)delegate ()
                {
                    System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
                    System.Windows.Application.Current.MainWindow.Activate();
                });                                
            }
            var visual = GetVisual?.Invoke();
            if (visual != null)
            {
                ClosePopups();
                var location = visual.PointToScreen(new Point(0, -6));
                // Centres over the element: for an element 200 wide at X 500 and a window 300
                // wide, Left = (200 - 300)/2 + 500 = 450.
                Left = (visual.ActualWidth - this.ActualWidth)/2 + location.X;
                Top = location.Y;
            }
            base.OnActivated(e);
        }

        private void ClosePopups()
        {
            // Finds the first open Popup among the current presentation sources by checking each
            // root visual's parent; only that one is closed.
            var popup = PresentationSource.CurrentSources
                .OfType<System.Windows.Interop.HwndSource>()
                .Select(h => h.RootVisual)
                .OfType<FrameworkElement>()
                .Select(f => f.Parent)
                .OfType<Popup>()
                .FirstOrDefault(p => p.IsOpen);
            if (popup != null) popup.IsOpen = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the request handled stops the hyperlink from navigating on its own.
            e.Handled = true;
        }
    }
}
