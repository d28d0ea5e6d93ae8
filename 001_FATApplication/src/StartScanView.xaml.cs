/*
 * Hosts the scan target picker and four wizard subviews, one per target kind, each bound to its
 * own view model resolved at construction. A target button makes its view model current. That
 * swaps the picker for the wizard border, shows only the matching subview and hooks the wizard's
 * Completed and Cancelled events. Next, Back, Finish and the local subview's scan actions all move
 * the current view model's ChangeStepCommand by one step. Completion raises FinishClick with the
 * quick-scan flag, and cancellation returns to the picker. Buttons share one ToolTip, which
 * ToolTipHelper opens after a short hover.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using APTAT.Common;
using FAT.Application.Models;
using FAT.Application.Models.Directory;

namespace FAT.Application
{
    public partial class StartScanView : BaseView
    {
        #region ToolTipHelper
        /// <summary>
        /// Attached property that shows a ToolTip mirroring a ContentControl's content; setting it
        /// opens the tooltip after a delay, and clearing it closes and empties the previous one.
        /// </summary>
        public class ToolTipHelper : DependencyObject
        {
            public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(ToolTip), typeof(ToolTipHelper), new UIPropertyMetadata(null, OnToolTipChanged));

            public static ToolTip GetToolTip(DependencyObject obj)
            {
                return (ToolTip)(obj.GetValue(ToolTipProperty));
            }

            public static void SetToolTip(DependencyObject obj, ToolTip value)
            {
                obj.SetValue(ToolTipProperty, value);
            }

            private static void OnToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
            {
                // The old tooltip is closed and its content dropped first, so a shared instance
                // moved between buttons does not keep the previous button's content.
                if (e.OldValue is ToolTip oldToolTip)
                {
                    oldToolTip.Content = null;
                    oldToolTip.IsOpen = false;
                }

                // Only ContentControl targets get a tooltip, because its content is copied from
                // ContentControl.Content; for other element types only the old value is cleared.
                if (e.NewValue != null && obj is ContentControl control) ApplyToolTip(control, e.NewValue as ToolTip);
            }

            private static void ApplyToolTip(ContentControl targetElement, ToolTip tooltip)
            {
                if (targetElement == null) return;

                // Waits 500 ms off the UI thread, then marshals back through the dispatcher,
                // because tooltip properties must be set on the UI thread.
                Task.Delay(500).ContinueWith(_ => targetElement.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Rechecks the attached value, so a pointer that left within the delay (which
                    // clears the property) leaves the tooltip closed.
                    if (GetToolTip(targetElement) != null)
                    {
                        tooltip.PlacementTarget = targetElement;
                        // Content is read from the element at show time, e.g. a button whose
                        // content is Next shows a tooltip reading Next.
                        tooltip.Content = targetElement.Content;
                        tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                        tooltip.IsOpen = true;
                    }
                })));
            }
        }
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Resolves one view model per target kind and keeps it for the view's lifetime, so
        /// switching to another target and back reuses the same view model instance.
        /// </summary>
        public StartScanView()
        {
            this.InitializeComponent();

            _scanDomainViewModel = CompositionHelper.Instance.Resolve<StartScanDomainViewModel>();
            _scanWorkgroupViewModel = CompositionHelper.Instance.Resolve<StartScanWorkgroupViewModel>();
            _scanByIpViewModel = CompositionHelper.Instance.Resolve<StartScanByIpViewModel>();
            _scanLocalViewModel = CompositionHelper.Instance.Resolve<StartScanLocalViewModel>();

            viewScanByIp.DataContext = _scanByIpViewModel;
            viewScanDomain.DataContext = _scanDomainViewModel;
            viewScanWorkgroup.DataContext = _scanWorkgroupViewModel;
            viewScanLocal.DataContext = _scanLocalViewModel;

            // The local subview's buttons map onto the wizard: quick scan sets the flag and then
            // advances, full scan advances like Finish, and custom scan advances like Next with
            // IsNext set.
            viewScanLocal.QuickScanAction = OnQuickScanClick;
            viewScanLocal.FullScanAction = OnFinishClick;
            viewScanLocal.CustomScanAction = OnNextClick;

            Unloaded += OnUnloaded;
        }

        #endregion

        #region Events
        public event EventHandler CancelClick;
        /// <summary>
        /// Raised when the current wizard completes; the args carry whether the quick scan path was
        /// taken.
        /// </summary>
        public event EventHandler<StartScanEventArgs> FinishClick;

        #endregion

        #region Event Handlers

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
            {
                CancelClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One tooltip shared by all buttons through ToolTipHelper; SetCurrentViewModel closes it
        /// whenever the active wizard changes.
        /// </summary>
        private ToolTip _tooltip = new ToolTip();

        /// <summary>
        /// Requests the step after the current one without IsNext; the Completed callback does
        /// nothing, so the outcome reaches this view through the view model's Completed event.
        /// </summary>
        private void OnFinishClick(object sender, RoutedEventArgs e)
        {
            _currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext
            {
                Step = _currentViewModel.CurrentStepIndex + 1,
                Completed = (ctx) => { }
            });
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            // Same request as OnFinishClick, but marked with IsNext.
            _currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext
            {
                Step = _currentViewModel.CurrentStepIndex + 1,
                IsNext = true,
                Completed = (ctx) => { }
            });
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            // The target step is CurrentStepIndex minus one, e.g. 2 becomes 1; no Completed
            // callback is supplied.
            _currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext
            {
                Step = _currentViewModel.CurrentStepIndex - 1
            });
            if (_currentViewModel == null)
                this.cancel.Visibility = Visibility.Visible;
        }

        private void OnActiveDirectoryClick(object sender, RoutedEventArgs e)
        {
            SetCurrentViewModel(_scanDomainViewModel);
            UpdateViewVisibility();
        }

        private void OnWorkgroupClick(object sender, RoutedEventArgs e)
        {
            SetCurrentViewModel(_scanWorkgroupViewModel);
            UpdateViewVisibility();
        }

        private void OnIpClick(object sender, RoutedEventArgs e)
        {
            SetCurrentViewModel(_scanByIpViewModel);
            UpdateViewVisibility();
        }

        private void OnThisClick(object sender, RoutedEventArgs e)
        {
            SetCurrentViewModel(_scanLocalViewModel);
            UpdateViewVisibility();
        }

        /// <summary>
        /// Switches the active wizard. The previous one gets ViewUnloadedCommand and loses both
        /// event handlers before the new one is loaded and subscribed, so an inactive wizard's
        /// events never reach this view. Passing null only detaches. DataContext is set first so
        /// bindings follow the new view model.
        /// </summary>
        private void SetCurrentViewModel(WizardViewModel viewModel)
        {
            this.DataContext = viewModel;
            if (_currentViewModel != null)
            {
                _currentViewModel.ViewUnloadedCommand.Execute(null);
                _currentViewModel.Completed -= OnWizardCompleted;
                _currentViewModel.Cancelled -= OnWizardCancelled;
            }

            _currentViewModel = viewModel;
            if (_currentViewModel != null)
            {
                wizardBorder.Visibility = Visibility.Visible;
                pathSelector.Visibility = Visibility.Hidden;

                _currentViewModel.ViewLoadedCommand.Execute(null);
                _currentViewModel.Completed += OnWizardCompleted;
                _currentViewModel.Cancelled += OnWizardCancelled;

                // Syncs the parent view model's current step with the wizard's own step as it
                // becomes active.
                _currentViewModel.ParentViewModel.CurrentStep = _currentViewModel.Step;
            }

            // Closing the shared tooltip is queued on the dispatcher, so it runs after the current
            // click handling finishes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _tooltip.IsOpen = false;
            }));
        }

        private void OnWizardCancelled(object sender, EventArgs e)
        {
            // Detaching with null leaves the picker layout to be restored by the two lines below.
            SetCurrentViewModel(null);

            wizardBorder.Visibility = Visibility.Hidden;
            pathSelector.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reports completion upward; _isQuickScan is set only by the quick scan action, and
        /// nothing here resets it.
        /// </summary>
        private void OnWizardCompleted(object sender, EventArgs e)
        {
            if (FinishClick != null)
            {
                var args = new StartScanEventArgs
                {
                    IsQuickScan = _isQuickScan,
                };

                FinishClick(this, args);
            }
        }

        /// <summary>
        /// Unloads the active wizard and puts it back on step 0, so the same instance starts from
        /// its first step when shown again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_currentViewModel != null)
            {
                _currentViewModel.ViewUnloadedCommand.Execute(true);
                _currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = 0 });
            }
        }
        #endregion

        /// <summary>
        /// Hides every subview and shows Cancel; then, when a wizard is active, hides Cancel and
        /// shows only the subview matching the view model's type.
        /// </summary>
        private void UpdateViewVisibility()
        {
            viewScanByIp.Visibility = Visibility.Hidden;
            viewScanDomain.Visibility = Visibility.Hidden;
            viewScanWorkgroup.Visibility = Visibility.Hidden;
            viewScanLocal.Visibility = Visibility.Hidden;
            cancel.Visibility = Visibility.Visible;

            if (_currentViewModel == null) return;

            cancel.Visibility = Visibility.Hidden;
            if (_currentViewModel is StartScanDomainViewModel)
            {
                viewScanDomain.Visibility = Visibility.Visible;
            }
            else if (_currentViewModel is StartScanWorkgroupViewModel)
            {
                viewScanWorkgroup.Visibility = Visibility.Visible;
            }
            else if (_currentViewModel is StartScanByIpViewModel)
            {
                viewScanByIp.Visibility = Visibility.Visible;
            }
            else if (_currentViewModel is StartScanLocalViewModel)
            {
                viewScanLocal.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each field holds one of the four resolved view models; _currentViewModel points at one
        /// of them, or is null while the picker is shown.
        /// </summary>
        private readonly StartScanDomainViewModel _scanDomainViewModel;
        private readonly StartScanWorkgroupViewModel _scanWorkgroupViewModel;
        private readonly StartScanByIpViewModel _scanByIpViewModel;
        private readonly StartScanLocalViewModel _scanLocalViewModel;
        private WizardViewModel _currentViewModel;
        private bool _isQuickScan;

        /// <summary>
        /// Records the quick scan choice before advancing, so the flag is already set when
        /// Completed fires.
        /// </summary>
        private void OnQuickScanClick(object sender, RoutedEventArgs e)
        {
            _isQuickScan = true;
            _currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext
            {
                Step = _currentViewModel.CurrentStepIndex + 1,
                Completed = (ctx) => { }
            });
        }

        /// <summary>
        /// Attaches the shared tooltip only when none is set, so repeated MouseEnter events don't
        /// restart the delay.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            var control = sender as Button;

            if (control.GetValue(ToolTipHelper.ToolTipProperty) == null)
                control.SetValue(ToolTipHelper.ToolTipProperty, _tooltip);
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            var control = sender as Button;

            // Clearing the property closes and empties the tooltip through OnToolTipChanged and
            // stops a pending delayed show.
            control.SetValue(ToolTipHelper.ToolTipProperty, null);
        }
    }
}
