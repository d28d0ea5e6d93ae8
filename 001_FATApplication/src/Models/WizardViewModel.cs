/*
 * Base view model for wizard pages that move through an array of step names. A ChangeStepCommand
 * carrying the target index first goes to OnStepChanging, which subclasses override to validate;
 * the move happens only if that override calls success. success then finishes the wizard when the
 * index passes the last step, cancels it when the index falls before the entry step, or otherwise
 * moves to that step, updates the button flags, calls OnStepChanged and raises the command's
 * completion. SetSteps must run before the view loads, because loading scans the array. Login and
 * Password read null while the current domain is used for deploying.
 */
using System;
using APTAT.Common.CompositionHelper;
using FAT.Application.Models.ModelBase;
using System.Windows;
using FAT.Application.Extensions;

namespace FAT.Application.Models
{
    public class WizardViewModel : ViewModel, IWizardStepViewModel
    {
        public event EventHandler Completed;

        public event EventHandler Cancelled;

        /// <summary>
        /// Null entries are skipped on load; the first non-null index becomes the entry step.
        /// </summary>
        protected string[] _steps;

        private bool _isNextEnabled;

        private bool _isBackEnabled;

        private bool _isFinishEnabled;

        private bool _isCancelEnabled;

        private int _currentStepIndex;

        /// <summary>
        /// A requested step below this index cancels the wizard instead of navigating to it.
        /// </summary>
        private int _entryIndex;

        private string _currentStep;

        public DelegateCommand ChangeStepCommand { get; private set; }

        public IMainViewModel ParentViewModel
        {
            // Read from Application.Current.MainWindow on every access, so it yields null when the
            // main window's DataContext is not an IMainViewModel.
            get { return System.Windows.Application.Current.MainWindow.DataContext as IMainViewModel; }
        }

        public int StepsCount
        {
            get { return _steps.Length; }
        }

        public string CurrentStep
        {
            get
            {
                return _currentStep;
            }
            private set
            {
                _currentStep = value;
                RaisePropertyChanged(@"CurrentStep");
            }
        }

        public int CurrentStepIndex
        {
            get
            {
                return _currentStepIndex;
            }
            private set
            {
                _currentStepIndex = value;
                RaisePropertyChanged(@"CurrentStepIndex");
            }
        }

        public bool IsNextEnabled
        {
            get { return _isNextEnabled; }
            protected set
            {
                _isNextEnabled = value;
                RaisePropertyChanged(@"IsNextEnabled");
            }
        }

        public bool IsBackEnabled
        {
            get { return _isBackEnabled; }
            protected set
            {
                _isBackEnabled = value;
                RaisePropertyChanged(@"IsBackEnabled");
            }
        }

        public bool IsFinishEnabled
        {
            get { return _isFinishEnabled; }
            protected set
            {
                _isFinishEnabled = value;
                RaisePropertyChanged(@"IsFinishEnabled");
            }
        }

        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            protected set
            {
                _isCancelEnabled = value;
                RaisePropertyChanged(@"IsCancelEnabled");
            }
        }

        public virtual string NextName
        {
            get { return "Next"; }
        }

        public void SetSteps(params string[] steps)
        {
            _steps = steps;
        }

        public virtual WizardStepEnum Step
        {
            get { return WizardStepEnum.None; }
        }

        public WizardViewModel()
        {
            ChangeStepCommand = new DelegateCommand(InvokeChangeStep);
            IsCancelEnabled = true;
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            // Starting at -1 lets the first increment test index 0. For example, steps {null, A,
            // B, C} stop at index 1, and every load restarts the wizard at that entry step.
            CurrentStepIndex = -1;
            do
            {
                CurrentStepIndex++;
                CurrentStep = _steps[CurrentStepIndex];
            } while (CurrentStep == null);
            _entryIndex = CurrentStepIndex;
            UpdateState();
        }

        private void InvokeChangeStep(object arg)
        {
            ChangeStepCommandContext commandContext = (ChangeStepCommandContext) arg;
            // The step being left is passed as previousStep, and all navigation happens inside the
            // callback.
            OnStepChanging(() =>
            {
                // An index of StepsCount or more means Finish; with four steps, Step 4 completes
                // the wizard.
                if (commandContext.Step >= StepsCount)
                {
                    OnCompleted();
                    if (Completed != null)
                    {
                        Completed(this, EventArgs.Empty);
                    }
                }
                else
                {
                    // With entry index 1, a request for step 0 raises Cancelled.
                    if (commandContext.Step < _entryIndex)
                    {
                        OnCancelled();
                        if (Cancelled != null)
                        {
                            Cancelled(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        CurrentStepIndex = commandContext.Step;
                        CurrentStep = _steps[CurrentStepIndex];
                        UpdateState();
                        OnStepChanged();
                        // Completion is raised only after an actual step move, not on finish or
                        // cancel.
                        commandContext.RaiseCompleted();
                    }
                }
            }, CurrentStep, commandContext);
        }

        #region ICredentialsViewModel

        protected string CurrentDomainName
        {
            get
            {

                // The domain name comes from the main view model and is null without one.
                IMainViewModel parent = ParentViewModel;
                if (parent != null) return parent.CurrentDomainName;
                else return null;
            }
        }

        public bool HasCurrentDomainName
        {
            get { return !string.IsNullOrEmpty(CurrentDomainName); }
        }

        private bool _useCurrentCredentials;

        public bool UseCurrentCredentials
        {
            get
            {
                // Reads true whenever a current domain name exists, and the setter then ignores
                // all changes.
                return _useCurrentCredentials || HasCurrentDomainName;
            }
            set
            {
                if ((UseCurrentCredentials == value) || HasCurrentDomainName)
                    return;

                _useCurrentCredentials = value;
                // Writes the backing field directly, so OnCredentialsChanged is not called on this
                // path.
                _useCurrentDomainForDeploy = value;
                RaisePropertyChanged(@"UseCurrentCredentials");
                RaisePropertyChanged(@"UseCurrentDomainForDeploy");
                RaisePropertyChanged(@"Login");
                RaisePropertyChanged(@"Password");
            }
        }

        private bool _useCurrentDomainForDeploy;

        /// <summary>
        /// Login and Password read null while this is true, so their change notifications are
        /// raised as well.
        /// </summary>
        public bool UseCurrentDomainForDeploy
        {
            get { return _useCurrentDomainForDeploy; }
            set
            {
                _useCurrentDomainForDeploy = value;
                OnCredentialsChanged();
                RaisePropertyChanged(@"UseCurrentDomainForDeploy");
                RaisePropertyChanged(@"Login");
                RaisePropertyChanged(@"Password");
            }
        }
        private string _login;

        public string Login
        {
            // The stored login survives while current-domain deploy is on and reappears when it is
            // turned off.
            get { return UseCurrentDomainForDeploy ? null : _login; }
            set
            {
                _login = value;
                OnCredentialsChanged();
                RaisePropertyChanged(@"Login");
            }
        }

        private string _password;

        public string Password
        {
            get { return UseCurrentDomainForDeploy ? null : _password; }
            set
            {
                _password = value;
                OnCredentialsChanged();
                RaisePropertyChanged(@"Password");
            }
        }

        protected virtual void OnCredentialsChanged()
        {
        }
        #endregion

        /// <summary>
        /// Sets the buttons from the current position: the first step has no Back, the last step
        /// swaps Next for Finish, and a single-step array shows only Finish. Only index 0 counts as
        /// first, so with steps {null, A, B} the entry step at index 1 still enables Back, and
        /// pressing it cancels.
        /// </summary>
        protected virtual void UpdateState()
        {
            if (CurrentStepIndex == 0 && CurrentStepIndex == _steps.Length - 1)
            {
                IsBackEnabled = false;
                IsNextEnabled = false;
                IsFinishEnabled = true;
            }
            else if (CurrentStepIndex == 0)
            {
                IsBackEnabled = false;
                IsNextEnabled = true;
                IsFinishEnabled = false;
            }
            else if (CurrentStepIndex == _steps.Length - 1)
            {
                IsBackEnabled = true;
                IsNextEnabled = false;
                IsFinishEnabled = true;
            }
            else
            {
                IsBackEnabled = true;
                IsNextEnabled = true;
                IsFinishEnabled = false;
            }
        }

        protected virtual void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            // By default every move is allowed at once.
            success();
        }

        protected virtual void OnStepChanged()
        {
        }

        protected virtual void OnCompleted()
        {
        }

        protected virtual void OnCancelled()
        {
        }
    }
}
