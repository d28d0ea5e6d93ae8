/*
 * Runs the domain page of the start-scan wizard. Loading the view clears the password and, when
 * idle with no computers held, fetches the domain's computers from the discovery service. Going
 * forward from SelectTargets saves the checked computers to the storage service. Going forward
 * from SelectPort copies the login and password to the parent view model, and moves on only if the
 * current domain is used or the parent accepts the credentials.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using APTAT.Common.CompositionHelper;
using APTAT.DeploymentCore.Directory;
using FAT.Application.Services;

namespace FAT.Application.Models.Directory
{
    /// <summary>
    /// Wizard page for the computers of this computer's Active Directory domain: SelectTargets (the
    /// domain's computers, fetched on load while none are held) and then the credentials step
    /// SelectPort. Leaving SelectTargets stores the checked computers and the domain as the source.
    /// The current-domain default of the credentials is read when that step is first shown.
    /// </summary>
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanDomainViewModel : WizardViewModel
    {
        public const string SelectTargets = "SelectTargets";
        public const string SelectPort = "SelectPort";

        private readonly ITargetsDiscoveryService _targetsDiscoveryService;
        private readonly IStorageService _storage;
        private ObservableCollection<DirectoryItem> _items;
        /// <summary>
        /// Set after the credentials step is first shown, so later visits do not overwrite
        /// UseCurrentDomainForDeploy.
        /// </summary>
        private bool _useCurrentNameDetermined;

        public StartScanDomainViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;
            SetSteps(null, SelectTargets, SelectPort);
        }

        public override WizardStepEnum Step
        {
            get { return WizardStepEnum.Domain; }
        }

        /// <summary>
        /// The domain's computers; each one's IsSelected is bound to its check box.
        /// </summary>
        public ObservableCollection<DirectoryItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(@"Items");
            }
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            Password = null;
            // The busy test stops a second fetch while one is running. A non-empty list is kept,
            // so coming back to the page keeps the user's checks.
            if (!IsBusy && (Items == null || Items.Count == 0))
                LoadComputers();
        }

        private async void LoadComputers()
        {
            IsBusy = true;
            Error = null;
            // Failures come back in args.Exception rather than being thrown here. IsBusy is
            // cleared before the outcome is read, whichever way it went.
            GetDirectoryItemsEventArgs args = await _targetsDiscoveryService.GetDomainComputers(this);
            IsBusy = false;
            if (args.Exception != null)
                Error = args.Exception.Message;
            else if (!args.Items.Any())
                Error = "No computers found in the domain";
            else
                Items = new ObservableCollection<DirectoryItem>(args.Items.OrderBy(o => o.Name));
        }

        protected override void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            if (previousStep == SelectTargets && context.IsForward(CurrentStepIndex))
            {
                // A forward move during the fetch is dropped: success is not called and no error
                // is shown.
                if (IsBusy) return;
                // Items stays null if the fetch failed or has not finished, hence the empty
                // fallback.
                var items = (Items ?? Enumerable.Empty<DirectoryItem>()).Where(i => i.IsSelected == true).ToArray();
                if (items.Length == 0)
                {
                    Error = "Please select at least one item";
                    return;
                }
                Error = null;
                _storage.SetValue("CheckedDirectoryItems", items);
                _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                {
                    Type = ETargetsDiscovererType.Domain,
                    Description = DevicesSourceDescription.GetNetworkDescription(items.Select(i => i.LdapPath).Distinct().ToArray())
                });
                success();
            }
            else if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                IMainViewModel parent = ParentViewModel;
                if (parent != null)
                {
                    parent.Login = Login;
                    parent.Password = Password;
                    string errorMessage;
                    // With the current domain the credentials are not checked; otherwise the
                    // parent's message is shown and the wizard stays on this step.
                    if (UseCurrentDomainForDeploy || parent.ValidateCredentials(out errorMessage))
                        success();
                    else
                        Error = errorMessage;
                }
                else
                {
                    // Without a parent there is nothing to validate against, so the step proceeds.
                    success();
                }
            }
            else
            {
                if (context.IsBackward(CurrentStepIndex))
                    Error = null;
                base.OnStepChanging(success, previousStep, context);
            }
        }

        protected override void OnStepChanged()
        {
            // Any step change clears the previous step's error.
            Error = null;
            if (CurrentStep == SelectPort && !_useCurrentNameDetermined)
            {
                UseCurrentDomainForDeploy = HasCurrentDomainName;
                RaisePropertyChanged(@"UseCurrentCredentials");
                _useCurrentNameDetermined = true;
            }
        }
    }
}
