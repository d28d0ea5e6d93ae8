/*
 * Shows threat details bound to a ThreatDetailsViewModel resolved in the constructor, and relays
 * the back button as BackClick to the hosting window.
 */
using System;
using System.Windows;
using APTAT.Common;
using FAT.Application.Models;
using Telerik.Windows;

namespace FAT.Application
{
    public partial class ThreatDetailsView : BaseView
    {
        #region Constructors & Destructors

        public ThreatDetailsView()
        {
            this.InitializeComponent();
            this.DataContext = CompositionHelper.Instance.Resolve<ThreatDetailsViewModel>();
        }

        #endregion

        #region Events
        public event EventHandler BackClick;

        #endregion

        #region Event Handlers
        /// <summary>
        /// Raises BackClick only when a handler is attached.
        /// </summary>
        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            if (BackClick != null)
            {
                BackClick(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
