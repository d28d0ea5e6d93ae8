/*
 * Drives a wizard step where the user lists network addresses or ranges to scan. Entries are kept
 * only after IpAddressWrapper parsing and two validator checks, and duplicates are rejected by
 * formatted text. Ranges returned by GetTargetRanges are loaded once, when the view first appears.
 * Moving forward from the address step starts an asynchronous discovery; its completion event
 * stores the found items and a source description in shared storage and then advances the wizard.
 * Moving forward from the port step stores them again and checks credentials.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentUx.Directory;
using FAT.Application.MarkupExtensions;
using FAT.Application.Models.ModelBase;
using FAT.Application.Services;
using FAT.Application.Views;

namespace FAT.Application.Models.Directory
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanByIpViewModel : WizardViewModel
    {
        /// <summary>
        /// Step names registered with SetSteps and compared against previousStep in OnStepChanging.
        /// </summary>
        public const string SelectIp = "SelectIp";
        public const string SelectPort = "SelectPort";
        private readonly ITargetsDiscoveryService _targetsDiscoveryService;
        private readonly IStorageService _storage;
        private string _inputString;
        /// <summary>
        /// Set after the first load, so the domain default and the target ranges are applied once
        /// rather than on every return to the view.
        /// </summary>
        private bool _useCurrentNameDetermined;
        private IpAddressValidator _validator;

        /// <summary>
        /// Discovered items, sorted by name when discovery completes and saved to storage under
        /// "CheckedDirectoryItems".
        /// </summary>
        public ICollection<object> CheckedItems { get; set; }
        public ObservableCollection<IpAddressWrapper> IpAddresses { get; private set; }

        public string InputString
        {
            get { return _inputString; }
            set
            {
                _inputString = value;
                RaisePropertyChanged("InputString");
            }
        }

        public override WizardStepEnum Step
        {
            get { return WizardStepEnum.NetworkAddresses; }
        }

        public DelegateCommand AddIpCommand { get; private set; }
        public DelegateCommand DeleteIpCommand { get; private set; }
        public DelegateCommand DeleteAllIpCommand { get; private set; }

        public StartScanByIpViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;

            _validator = new IpAddressValidator();

            SetSteps(null, SelectIp, SelectPort);

            IpAddresses = new ObservableCollection<IpAddressWrapper>();

            AddIpCommand = new DelegateCommand(InvokeAddIpCommand);
            DeleteIpCommand = new DelegateCommand(InvokeDeleteIpCommand);
            // Delete-all shares the delete handler, so it removes whatever items the command
            // argument carries.
            DeleteAllIpCommand = new DelegateCommand(InvokeDeleteIpCommand);
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);

            if (!_useCurrentNameDetermined)
            {
                UseCurrentDomainForDeploy = HasCurrentDomainName;
                RaisePropertyChanged("UseCurrentCredentials");
                _useCurrentNameDetermined = true;

                GetTargetRanges();
            }

            // The password is cleared on every load, so an earlier entry is not kept when the view
            // is shown again.
            Password = null;

            // Removing the handler before adding it keeps repeated loads from attaching it twice,
            // which would run the completion logic twice.
            _targetsDiscoveryService.GetByIpAddressesCompleted -= OnGetByIpAddressesCompleted;
            _targetsDiscoveryService.GetByIpAddressesCompleted += OnGetByIpAddressesCompleted;
        }

        /// <summary>
        /// Each returned tuple is joined with "/" into one entry and added only if both validator
        /// checks pass, so entries that fail validation are dropped without an error.
        /// </summary>
        private async void GetTargetRanges()
        {
            var range = await _targetsDiscoveryService.GetTargetRanges();
            foreach (var tuple in range)
            {
                var ipAddress = new IpAddressWrapper();
                ipAddress.Text = String.Join("/", tuple.Item1, tuple.Item2);
                string validationMessage;
                if (_validator.Validate1(ipAddress, out validationMessage) && _validator.Validate2(ipAddress, out validationMessage))
                    IpAddresses.Add(ipAddress);
            }
        }
        
        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);

            // Detaching on unload stops a hidden view from reacting to discovery results.
            _targetsDiscoveryService.GetByIpAddressesCompleted -= OnGetByIpAddressesCompleted;
        }

        private void InvokeDeleteIpCommand(object e)
        {
            var args = (CancelItemArgs) e;

            // Only items delivered as a sequence are removed; a single item that is not enumerable
            // is ignored.
            var items = args.Item as IEnumerable<object>;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item is IpAddressWrapper ipAddress)
                    {
                        IpAddresses.Remove(ipAddress);
                    }
                }
            }
        }

        private void InvokeAddIpCommand(object e)
        {
            Error = null;

            var args = (CancelItemArgs) e;

            var ipAddress = new IpAddressWrapper();
            string validationMessage;
            // Setting Text can throw ValidationException for input it cannot parse, and the
            // message is then shown and the entry cancelled.
            try
            {
                ipAddress.Text = (string) args.Item;
            }
            catch (ValidationException ex)
            {
                Error = ex.Message;
                args.Cancel = true;
                return;
            }

            // Validate2 runs only if Validate1 passes, so validationMessage holds the message of
            // the first failing check.
            if (_validator.Validate1(ipAddress, out validationMessage) && _validator.Validate2(ipAddress, out validationMessage))
            {
                // Duplicates are compared by FormattedText rather than by the raw typed text.
                if (IpAddresses.Any(o => o.FormattedText == ipAddress.FormattedText))
                {
                    Error = "The same network address or range was already added";
                    args.Cancel = true;
                }
                else
                {
                    IpAddresses.Add(ipAddress);
                    RaisePropertyChanged("IpAddresses");
                }
            }
            else
            {
                Error = validationMessage;
                args.Cancel = true;

            }
        }

        protected override void OnStepChanging(System.Action success, string previousStep, ChangeStepCommandContext context)
        {
            Error = null;
            // Going forward from the address step needs at least one entry. Discovery then runs
            // asynchronously, and success is invoked later by OnGetByIpAddressesCompleted, so the
            // step does not advance here.
            if (previousStep == SelectIp && context.IsForward(CurrentStepIndex))
            {
                if (IpAddresses.Count == 0)
                {
                    Error = "Please enter at least one network address";
                    return;
                }
                IsBusy = true;
                // Passing this instance as UserState lets the completion handler match the event
                // to the request it started.
                _targetsDiscoveryService.GetByIpAddresses(IpAddresses, CheckIfCanUseCurrentCredentials, new OperationContext()
                {
                    Success = success,
                    UserState = this,
                });
            }
            else if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                // The port step rewrites the same storage keys as discovery completion, so later
                // changes to CheckedItems or the address list are saved before leaving.
                _storage.SetValue("CheckedDirectoryItems", CheckedItems);

                string[] networks = IpAddresses.Select(elm => elm.FormattedText).ToArray();
                _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                {
                    Type = ETargetsDiscovererType.Network,
                    Description = DevicesSourceDescription.GetNetworkDescription(networks)
                });

                var parent = ParentViewModel;
                if (parent != null)
                {
                    parent.Login = Login;
                    parent.Password = Password;
                    string error;
                    // The parent validates explicit credentials only when the current domain
                    // account is not used.
                    if (UseCurrentDomainForDeploy || parent.ValidateCredentials(out error))
                    {
                        success();
                    }
                    else
                        Error = error;
                }
                else
                {
                    // Without a parent view model there is nothing to validate, and the step
                    // advances.
                    success();
                }
            }
            else
            {
                if (context.IsBackward(CurrentStepIndex))
                {
                    Error = null;
                }
                base.OnStepChanging(success, previousStep, context);
            }
        }

        private void CheckIfCanUseCurrentCredentials(bool local)
        {
            UseCurrentCredentials = local;
        }

        private void OnGetByIpAddressesCompleted(object sender, GetByIpAddressEventArgs e)
        {
            var context = (OperationContext)e.UserState;

            // Completion events raised for requests from other view model instances are ignored.
            if (context.UserState != this)
                return;

            IsBusy = false;

            if (e.Exception == null)
            {
                CheckedItems = new Collection<object>(e.Items.OrderBy(o => o.Name).ToArray());
                _storage.SetValue("CheckedDirectoryItems", CheckedItems);


                string[] networks = IpAddresses.Select(elm => elm.FormattedText).ToArray();
                _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                {
                    Type = ETargetsDiscovererType.Network,
                    Description = DevicesSourceDescription.GetNetworkDescription(networks)
                });

                context.Success();
            }
            else
            {
                // On failure the exception message is shown and Success is not called, so the
                // wizard stays on the address step.
                Error = e.Exception.Message;
            }
        }
    }
}
