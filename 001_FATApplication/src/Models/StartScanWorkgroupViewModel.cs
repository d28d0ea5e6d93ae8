/*
 * Drives the workgroup branch of the scan wizard through SelectWorkgroup, SelectTargets and
 * SelectPort. Each forward move runs that step's check in OnStepChanging and calls the success
 * callback only when the check passes; the base wizard then moves the step. Workgroup lists come
 * from the discovery service, whose GetWorkgroupCompleted event fills either the root Items or a
 * node's children and then calls the OperationContext success. The _workgroupCredentialsChanged
 * flag, set whenever the name or mode changes, decides whether leaving the first step reloads the
 * list. Ticked tree items are tracked in _checkedItems alongside each item's IsSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using APTAT.Core.Descent.Apt;
using APTAT.DeploymentCore.Directory;
using FAT.Application.Models.ModelBase;
using FAT.Application.Services;
using Telerik.Windows.Controls;
using System.Collections.Generic;
using FAT.Application.Extensions;

namespace FAT.Application.Models
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanWorkgroupViewModel : WizardViewModel
    {
        private ITargetsDiscoveryService _targetsDiscoveryService;
        private IStorageService _storage;
        /// <summary>
        /// The count of this collection decides whether anything was ticked at all. The targets
        /// themselves are read back from Items when leaving SelectTargets.
        /// </summary>
        private readonly ICollection<object> _checkedItems;

        public ObservableCollection<DirectoryItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                RaisePropertyChanged(@"Items");
            }
        }

        public const string SelectWorkgroup = "SelectWorkgroup";
        public const string SelectTargets = "SelectTargets";
        public const string SelectPort = "SelectPort";

        public override WizardStepEnum Step
        {
            get { return WizardStepEnum.Workgroup; }
        }

        public DelegateCommand ExpandCommand { get; private set; } 

        public DelegateCommand CheckItemCommand { get; private set; } 

        public DelegateCommand UncheckItemCommand { get; private set; }

        private ObservableCollection<DirectoryItem> _items;
        /// <summary>
        /// Starts true, so the first forward move from SelectWorkgroup always loads. It is cleared
        /// once a load succeeds or is started. It is set again by name or mode changes, by failed
        /// loads and on every view load.
        /// </summary>
        private bool _workgroupCredentialsChanged = true;
        private string _workgroupName;
        private bool _useCurrentNameDetermined;
        /// <summary>
        /// Enumeration is the default mode; while it is on, WorkgroupName reads null.
        /// </summary>
        private bool _enumerateWorkgroups = true;

        public StartScanWorkgroupViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;
            // Index 0 is null, so InvokeViewLoaded skips it and the wizard enters at
            // SelectWorkgroup (index 1). Going back to 0 falls below that entry index and cancels
            // the wizard.
            SetSteps(new[] { null, SelectWorkgroup, SelectTargets, SelectPort });
            ExpandCommand = new DelegateCommand(InvokeExpand);
            CheckItemCommand = new DelegateCommand(InvokeCheckItem);
            UncheckItemCommand = new DelegateCommand(InvokeUncheckItem);
            _checkedItems = new Collection<object>();
        }

        /// <summary>
        /// Children are requested only when the node's Items exists and is empty.
        /// OnGetWorkgroupCompleted then fills item.Items and its Success raises the expand
        /// completion. A node with null Items or with children already loaded completes at once.
        /// </summary>
        private void InvokeExpand(object arg)
        {
            ExpandCommandContext commandContext = (ExpandCommandContext)arg;
            DirectoryItem item = (DirectoryItem)commandContext.DirectoryItem;
            if (item != null &&
                item.Items != null &&
                !item.Items.Any())
                _targetsDiscoveryService.GetWorkgroup(item.Name, item,
                    new OperationContext { UserState = this, Success = () => commandContext.RaiseCompleted() });
            else
                commandContext.RaiseCompleted();
        }

        private void InvokeCheckItem(object arg)
        {
            // Collection allows duplicates; InvokeUncheckItem removes one occurrence per call.
            _checkedItems.Add(arg);
            ISelectableItem item = arg as ISelectableItem;
            if (item != null)
            {
                item.IsSelected = true;
            }
            // Ticking anything clears a previous "Please select at least one item" message.
            Error = null;
        }

        private void InvokeUncheckItem(object arg)
        {
            _checkedItems.Remove(arg);
            ISelectableItem item = arg as ISelectableItem;
            if (item != null)
            {
                item.IsSelected = false;
            }
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            // The credential default and the machine's current workgroup name are set only on the
            // first load, so later loads keep what the user entered.
            if (!_useCurrentNameDetermined)
            {
                UseCurrentDomainForDeploy = HasCurrentDomainName;
                RaisePropertyChanged(@"UseCurrentCredentials");
                _useCurrentNameDetermined = true;
                GetCurrentWorkgroupName();
            }
            // Every load clears the password and forces the next forward move from SelectWorkgroup
            // to reload the list.
            Password = null;
            _workgroupCredentialsChanged = true;
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times the view loads.
            _targetsDiscoveryService.GetWorkgroupCompleted -= OnGetWorkgroupCompleted;
            _targetsDiscoveryService.GetWorkgroupCompleted += OnGetWorkgroupCompleted;
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);
            _targetsDiscoveryService.GetWorkgroupCompleted -= OnGetWorkgroupCompleted;

            // Ticked items are cleared only when the unload command receives a non-null argument.
            if (arg != null)
            {
                _checkedItems.Clear();
            }
        }

        /// <summary>
        /// A reported exception becomes null, so callers show "No Workgroups found". An exception
        /// thrown by the task is caught by TryAction instead.
        /// </summary>
        private async Task<GetDirectoryItemsEventArgs> GetWorkgroups()
        {
            GetDirectoryItemsEventArgs args = await _targetsDiscoveryService.GetWorkgroups(this);

            if (args.Exception != null)
            {
                return null;
            }
            else
            {
                return args;
            }
        }

        private void GetCurrentWorkgroupName()
        {
            WorkgroupName = _targetsDiscoveryService.GetCurrentWorkgroupName();
        }

        protected override async void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            // The name is required only when workgroups are not enumerated. The list reloads only
            // when the flag is set; otherwise the wizard advances at once.
            if (previousStep == SelectWorkgroup && context.IsForward(CurrentStepIndex))
            {
                Error = null;
                if (string.IsNullOrEmpty(WorkgroupName) && !EnumerateWorkgroups)
                {
                    Error = "Please specify Workgroup";
                }
                else
                {
                    if (_workgroupCredentialsChanged)
                    {
                        IsBusy = true;

                        _checkedItems.Clear();

                        if (EnumerateWorkgroups)
                        {
                            // TryAction logs a thrown exception and yields null, and GetWorkgroups
                            // maps a reported failure to null, so both end in the same error.
                            var groups = await TryAction(GetWorkgroups());

                            if (groups == null)
                            {
                                IsBusy = false;
                                Error = "No Workgroups found";
                                return;
                            }

                            Items = new ObservableCollection<DirectoryItem>(groups.Items);
                            IsBusy = false;
                            if (Items.Any())
                            {
                                // The flag is cleared only after a non-empty list, so an empty or
                                // failed result reloads on the next attempt.
                                base.OnStepChanging(success, previousStep, context);
                                _workgroupCredentialsChanged = false;
                            }
                            else
                                Error = "No Workgroups found";
                        }
                        else
                        {
                            // The named workgroup loads asynchronously. success runs from
                            // OnGetWorkgroupCompleted, which also clears IsBusy and, on failure,
                            // sets the flag again.
                            _targetsDiscoveryService.GetWorkgroup(WorkgroupName, null, new OperationContext { Success = success, UserState = this });
                            _workgroupCredentialsChanged = false;
                        }
                    }
                    else
                        success();
                }
            }
            else if (previousStep == SelectTargets && context.IsForward(CurrentStepIndex))
            {
                if (_checkedItems == null || _checkedItems.Count == 0)
                {
                    Error = "Please select at least one item";
                }
                else
                {
                    // The selection is read from the tree, not from _checkedItems. If no selected
                    // object is a DirectoryItem, the stale ticks are dropped and the user stays on
                    // this step.
                    var items = Items.GetSelectedItemsWithItemsPriority().OfType<DirectoryItem>().ToArray();
                    if (items.Length == 0)
                    {
                        Error = "Please select at least one item";
                        _checkedItems.Clear();
                        return;
                    }

                    // Current credentials are offered only when the single selected item is the
                    // local computer.
                    CheckIfCanUseCurrentCredentials(items);
                    _storage.SetValue("CheckedDirectoryItems", items);
                    // The distinct LDAP paths of the selection describe the network for the scan;
                    // for example, three computers in two workgroups give two paths.
                    var workGroups = DevicesSourceDescription.GetNetworkDescription(items.GroupBy(i => i.LdapPath).Select(i => i.Key).Distinct().ToArray());
                    _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                    {
                        Type = ETargetsDiscovererType.Workgroup,
                        Description = workGroups
                    });
                    success();
                }
            }
            else if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                // The entered credentials are copied to the main view model and validated there.
                // Without a main view model, the step passes with no check.
                IMainViewModel parent = ParentViewModel;
                if (parent != null)
                {
                    parent.Login = Login;
                    parent.Password = Password;
                    string errorMessage;
                    // When current-domain credentials are used, ValidateCredentials is not called
                    // and errorMessage is never read.
                    if (UseCurrentDomainForDeploy || parent.ValidateCredentials(out errorMessage))
                    {
                        success();
                    }
                    else
                    {
                        Error = errorMessage;
                    }
                }
                else
                {
                    success();
                }
            }
            else
            {
                // Every other transition uses the base behaviour of moving at once; backward moves
                // also clear the error first.
                if (context.IsBackward(CurrentStepIndex))
                {
                    Error = null;
                }
                base.OnStepChanging(success, previousStep, context);
            }
        }

        protected override void OnStepChanged()
        {
            // Runs after every completed step move, so no message carries over to the new step.
            Error = null;
        }

        private void CheckIfCanUseCurrentCredentials(DirectoryItem[] selectedItems)
        {
            UseCurrentCredentials = IsOnlyLocalComputer(selectedItems);
        }

        /// <summary>
        /// Returns true only for an array of at most one item in which every item is a local
        /// Computer. An empty array would return true, but the caller returns earlier on zero
        /// items.
        /// </summary>
        private bool IsOnlyLocalComputer(DirectoryItem[] selectedItems)
        {
            if (selectedItems.Length > 1) return false;

            foreach (var directoryItem in selectedItems)
            {
                if (directoryItem.Type != DirectoryItemType.Computer || !directoryItem.IsLocalComputer)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The service event reaches every subscriber, so results requested by another view model
        /// are dropped by comparing the context's UserState with this instance. Both root loads and
        /// node expansions arrive here. e.Parent tells them apart, and children are sorted by name.
        /// </summary>
        private void OnGetWorkgroupCompleted(object sender, GetDirectoryItemsEventArgs e)
        {
            OperationContext operationContext = (OperationContext)e.UserState;
            if (operationContext.UserState != this)
                return;
            IsBusy = false;
            if (e.Exception == null)
            {
                if (e.Parent == null)
                    Items = new ObservableCollection<DirectoryItem>(e.Items.OrderBy(o => o.Name));
                else
                    e.Parent.Items = new ObservableCollection<DirectoryItem>(e.Items.OrderBy(o => o.Name));
                Error = null;
                operationContext.Success();
            }
            else
            {
                // Any failure, for the root list or for a node, shows the same message and forces
                // the next forward move to reload.
                Error = "No Workgroups found";
                _workgroupCredentialsChanged = true;
            }
        }

        /// <summary>
        /// Reads null while enumerating, so the typed name is ignored but kept for when enumeration
        /// is turned off. Any real change marks the list for reload.
        /// </summary>
        public string WorkgroupName
        {
            get
            {
                return EnumerateWorkgroups ? null : _workgroupName;
            }
            set
            {
                if(_workgroupName != value) _workgroupCredentialsChanged = true;
                _workgroupName = value;
                RaisePropertyChanged(@"WorkgroupName");
            }
        }

        /// <summary>
        /// Toggling the mode marks the list for reload and also notifies WorkgroupName, whose
        /// getter depends on this flag.
        /// </summary>
        public bool EnumerateWorkgroups
        {
            get
            {
                return _enumerateWorkgroups;
            }
            set
            {
                if(_enumerateWorkgroups != value) _workgroupCredentialsChanged = true;
                _enumerateWorkgroups = value;
                RaisePropertyChanged(@"EnumerateWorkgroups");
                RaisePropertyChanged(@"WorkgroupName");
            }
        }

        /// <summary>
        /// Awaits the task and, on any exception, logs it and returns null. T is restricted to
        /// classes so that null can stand for failure.
        /// </summary>
        private async Task<T> TryAction<T>(Task<T> task) where T : class
        {
            T taskResult = null;
            try
            {
                taskResult = await task;
            }
            catch (Exception ex)
            {
                TryActionException(ex);
            }
            return taskResult;
        }

        /// <summary>
        /// Writes the exception type, message and stack trace at Error level.
        /// </summary>
        private void TryActionException(Exception ex)
        {
            LogHelper.Trace(System.Diagnostics.TraceEventType.Error, string.Format("TryAction error: {0} {1}{2}{3}",
                  ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace));
        }
    }
}
