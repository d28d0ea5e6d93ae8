/*
 * Carries the local-scan wizard page from scan type to stored scan settings. The step names given
 * to SetSteps set the order that OnStepChanging checks, and the base wizard calls OnStepChanging
 * on each move. The check and uncheck commands keep their own list of checked folders, apart from
 * the tree, and that list is pruned of nested folders only when the folder step is left. Finishing
 * writes three values into IStorageService under the keys "CheckedDirectoryItems",
 * "DevicesSourceDescription" and "CustomScanOptions".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using APTAT.Common.CompositionHelper;
using APTAT.DeploymentCore.Directory;
using FAT.Application.Models.Apt;
using FAT.Application.Services;

namespace FAT.Application.Models
{
    /// <summary>
    /// Wizard page for scanning this computer. On SelectScanType the quick and full buttons move
    /// forward without IsNext and finish at once; custom (or Next) moves to SelectFolders, a tree
    /// of drives whose sub-folders ExpandCommand loads on demand. Finishing stores this computer as
    /// the only target, and the checked folders as CustomScanOptions (null for quick and full).
    /// </summary>
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanLocalViewModel : WizardViewModel
    {
        public const string SelectScanType = "SelectScanType";
        public const string SelectFolders = "SelectFolders";

        private readonly IFileBrowserService _fileBrowserService;
        private readonly IStorageService _storage;
        /// <summary>
        /// Folders checked through CheckItemCommand, each listed once because the check command
        /// skips one already present; nested folders stay here until the folder step is left.
        /// </summary>
        private readonly List<FolderItem> _checkedItems = new List<FolderItem>();
        private ObservableCollection<FolderItem> _items;
        /// <summary>
        /// True by default, so a custom scan includes the critical areas unless the user clears it.
        /// </summary>
        private bool _scanCriticalAreas = true;

        public StartScanLocalViewModel(IFileBrowserService fileBrowserService, IStorageService storage)
        {
            _fileBrowserService = fileBrowserService;
            _storage = storage;
            SetSteps(null, SelectScanType, SelectFolders);
            ExpandCommand = new DelegateCommand(InvokeExpand);
            CheckItemCommand = new DelegateCommand(InvokeCheckItem);
            UncheckItemCommand = new DelegateCommand(InvokeUncheckItem);
        }

        public override WizardStepEnum Step
        {
            get { return WizardStepEnum.Local; }
        }

        public DelegateCommand ExpandCommand { get; private set; }

        public DelegateCommand CheckItemCommand { get; private set; }

        public DelegateCommand UncheckItemCommand { get; private set; }

        /// <summary>
        /// The drives, read on the first load.
        /// </summary>
        public ObservableCollection<FolderItem> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                RaisePropertyChanged(@"Items");
            }
        }

        public bool ScanCriticalAreas
        {
            get { return _scanCriticalAreas; }
            set
            {
                _scanCriticalAreas = value;
                RaisePropertyChanged(@"ScanCriticalAreas");
            }
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            // The drives are read only on the first load; loading the view again keeps the tree,
            // its expanded folders and its checks.
            if (Items == null)
                Items = new ObservableCollection<FolderItem>(_fileBrowserService.GetDrives());
        }

        private void InvokeExpand(object arg)
        {
            var context = (ExpandCommandContext)arg;
            var item = context.DirectoryItem as FolderItem;
            // Null Items marks a folder not yet read; a folder read once keeps its collection,
            // even an empty one, so expanding it again does not list the disk again.
            if (item != null && item.Items == null)
                item.Items = new ObservableCollection<FolderItem>(_fileBrowserService.GetFolders(item.Path));
            // Raised in every case, also when the argument is not a FolderItem, so the view's
            // expand always finishes.
            context.RaiseCompleted();
        }

        private void InvokeCheckItem(object arg)
        {
            var item = arg as FolderItem;
            if (item == null) return;
            item.IsChecked = true;
            if (!_checkedItems.Contains(item)) _checkedItems.Add(item);
            // Checking a folder clears the "Please select at least one folder" error that the
            // folder step may have shown.
            Error = null;
        }

        private void InvokeUncheckItem(object arg)
        {
            var item = arg as FolderItem;
            if (item == null) return;
            item.IsChecked = false;
            // Error is left as it is here; an empty selection is only reported when the user tries
            // to move forward.
            _checkedItems.Remove(item);
        }

        protected override void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            Error = null;
            // The quick and full buttons move forward without IsNext, while Next from the type
            // step moves forward with IsNext and goes on to the folder step through the base
            // class.
            if (previousStep == SelectScanType && context.IsForward(CurrentStepIndex) && !context.IsNext)
            {
                // Quick and full scans skip the folder step: the target index is moved past the
                // last step so that success completes the wizard.
                Store(null);
                context.Step = StepsCount;
                success();
            }
            else if (previousStep == SelectFolders && context.IsForward(CurrentStepIndex))
            {
                // A folder under another checked folder is covered by it and is left out.
                var folders = _checkedItems.Where(f => !_checkedItems.Any(o => o != f && IsUnder(f.Path, o.Path))).ToArray();
                // With no folder left the step change stops without calling success, so the wizard
                // stays on the folder step and shows the error.
                if (folders.Length == 0)
                {
                    Error = "Please select at least one folder";
                    return;
                }
                Store(new CustomScanOptions(folders, ScanCriticalAreas));
                success();
            }
            else
            {
                // Moves back, and the other moves not handled above, go through the base wizard.
                base.OnStepChanging(success, previousStep, context);
            }
        }

        private void Store(CustomScanOptions options)
        {
            // The scan target is always this machine alone, with a new TargetUid on each store.
            _storage.SetValue("CheckedDirectoryItems", new[]
            {
                new DirectoryItem
                {
                    Name = Environment.MachineName,
                    IPAddress = "127.0.0.1",
                    IsLocalComputer = true,
                    IsOnline = true,
                    Type = DirectoryItemType.Computer,
                    TargetUid = Guid.NewGuid()
                }
            });
            _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
            {
                Type = ETargetsDiscovererType.Local,
                Description = Environment.MachineName
            });
            // Stored even when null, so a custom choice from an earlier pass through the wizard
            // does not remain after a quick or full scan is chosen.
            _storage.SetValue("CustomScanOptions", options);
        }

        private static bool IsUnder(string path, string folder)
        {
            // The separator is added so that only real sub-folders match: with C:\Data checked,
            // C:\Data\Logs is under it and is dropped, but C:\Database is not, and the case of
            // letters is ignored.
            string prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
