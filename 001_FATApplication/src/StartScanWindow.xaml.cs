/*
 * Dialog shell around the start scan view. The view's FinishClick stores the quick-scan flag and
 * sets DialogResult true, CancelClick sets it false, and the close button leaves it unset. Callers
 * read IsQuickScan after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FAT.Application
{
    public partial class StartScanWindow : Window
    {
        #region Constructors & Destructors

        public StartScanWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public bool IsQuickScan { get; private set; }

        #endregion

        #region Event Handlers
        private void OnFinishClick(object sender, StartScanEventArgs e)
        {
            this.IsQuickScan = e.IsQuickScan;
            this.DialogResult = true;
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// A left press anywhere on the window drags it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion
    }
}
