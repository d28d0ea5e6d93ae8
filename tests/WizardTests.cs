/*
 * Start-scan wizard: the network-address entry rules, discovery on this machine only
 * (127.0.0.1 / localhost), the local wizard's paths and folder tree, and a domain wizard whose
 * directory service is not there. No packet leaves this machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentUx.Directory;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using FAT.Application.Models.Directory;
using FAT.Application.Services;
using FAT.Application.Views;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Drives the three start-scan wizard view models and TargetsDiscoveryService directly, with
    /// one StorageService per test instance, and checks what the wizards write under
    /// CheckedDirectoryItems, DevicesSourceDescription and CustomScanOptions. Until polls a
    /// condition every 20 ms for up to 500 rounds, about ten seconds. Within fails a task that does
    /// not finish within ten seconds. Forward builds a step change aimed one past the current step
    /// with a Completed callback that does nothing. Discovery is asked only about loopback names,
    /// and the domain test returns early on a domain-joined Windows machine.
    /// </summary>
    public class WizardTests
    {
        private readonly StorageService _storage = new StorageService();

        private static async Task Until(Func<bool> condition)
        {
            // After the loop the condition is asserted once more, so running out of rounds fails
            // the test instead of passing quietly.
            for (int i = 0; i < 500 && !condition(); i++) await Task.Delay(20);
            Assert.True(condition());
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            // Awaiting the task again after WhenAny returns its result, or rethrows its exception
            // if it faulted.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }

        private static ChangeStepCommandContext Forward(WizardViewModel vm, bool isNext = false)
        {
            // On the local wizard's first step, IsNext false finishes a quick or full scan at
            // once, while true moves on to folder selection.
            return new ChangeStepCommandContext { Step = vm.CurrentStepIndex + 1, IsNext = isNext, Completed = c => { } };
        }

        [Fact]
        public void IpEntryAcceptsEachFormOnceAndRefusesBadEntriesWithTheirMessage()
        {
            var vm = new StartScanByIpViewModel(new TargetsDiscoveryService(), _storage);
            // Cancel set to true means the entry was refused, and vm.Error then holds the reason.
            Func<string, CancelItemArgs> add = text =>
            {
                var args = new CancelItemArgs { Item = text };
                vm.AddIpCommand.Execute(args);
                return args;
            };

            foreach (var text in new[] { "10.0.0.1", " 10.0.0.1 - 10.0.0.5", "10.0.0.0/24", "10.1.0.9/255.255.255.0", "HomeComputer" })
                Assert.False(add(text).Cancel, vm.Error);
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.1-10.0.0.5", "10.0.0.0/24", "10.1.0.0/24", "HomeComputer" },
                vm.IpAddresses.Select(a => a.FormattedText));

            Assert.True(add("10.0.0.0/255.255.255.0").Cancel);
            Assert.Equal("The same network address or range was already added", vm.Error);

            // The refusals cover an octet over 255, a non-contiguous mask, only three octets, a
            // reversed range, and /8, which spans 16777216 addresses against the limit of 65536.
            var refused = new Dictionary<string, string>
            {
                { "10.0.0.256", "is not an IP address" },
                { "10.0.0.0/255.0.255.0", "is not an IP address" },
                { "10.0.0", "is not an IP address" },
                { "10.0.0.9-10.0.0.1", "starts after it ends" },
                { "10.0.0.0/8", "at most 65536" }
            };
            foreach (var entry in refused)
            {
                Assert.True(add(entry.Key).Cancel, entry.Key);
                Assert.Contains(entry.Value, vm.Error);
            }
            // No refused entry was added, so the list still holds five.
            Assert.Equal(5, vm.IpAddresses.Count);
        }

        [Fact]
        public async Task DiscoveryOnThisMachineFindsItOnceAsTheLocalComputer()
        {
            var service = new TargetsDiscoveryService();
            var done = new TaskCompletionSource<GetByIpAddressEventArgs>();
            service.GetByIpAddressesCompleted += (s, e) => done.TrySetResult(e);
            bool? onlyLocal = null;
            // UserState is handed back unchanged in the completion arguments.
            var context = new OperationContext { UserState = this };

            service.GetByIpAddresses(new[] { "127.0.0.1", "localhost" }.Select(t => new IpAddressWrapper { Text = t }), b => onlyLocal = b, context);
            var args = await Within(done.Task);

            Assert.Null(args.Exception);
            Assert.Same(context, args.UserState);
            var item = Assert.Single(args.Items);
            Assert.Equal(Environment.MachineName, item.Name);
            Assert.Equal("127.0.0.1", item.IPAddress);
            Assert.True(item.IsLocalComputer && item.IsOnline && item.IsSelected == true);
            Assert.True(onlyLocal);

            // Nothing to probe ends in the error the IP step shows, not in an empty target list.
            done = new TaskCompletionSource<GetByIpAddressEventArgs>();
            service.GetByIpAddresses(new IpAddressWrapper[0], b => onlyLocal = b, context);
            Assert.Contains("No computer answered", (await Within(done.Task)).Exception.Message);
        }

        [Fact]
        public void QuickOrFullScanFinishesAtOnceWithThisComputerAndNoCustomOptions()
        {
            var vm = new StartScanLocalViewModel(new FileBrowserService(), _storage);
            bool completed = false;
            vm.Completed += (s, e) => completed = true;
            // The options stored beforehand must be cleared by a quick or full scan.
            _storage.SetValue("CustomScanOptions", new CustomScanOptions(new FolderItem[0], false));

            vm.ViewLoadedCommand.Execute(null);
            vm.ChangeStepCommand.Execute(Forward(vm));

            Assert.True(completed);
            // The only target is this computer, the source type is Local, and CustomScanOptions is
            // removed.
            var item = Assert.Single(_storage.GetValue<DirectoryItem[]>("CheckedDirectoryItems"));
            Assert.True(item.IsLocalComputer && item.IsOnline);
            Assert.Equal(Environment.MachineName, item.Name);
            var source = _storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription");
            Assert.Equal(ETargetsDiscovererType.Local, source.Type);
            Assert.Null(_storage.GetValue<CustomScanOptions>("CustomScanOptions"));
        }

        [Fact]
        public void CustomScanNeedsACheckedFolderAndStoresOnlyTheTopmostOnes()
        {
            string root = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "b", "inner"));
            Directory.CreateDirectory(Path.Combine(root, "a"));
            try
            {
                var vm = new StartScanLocalViewModel(new FileBrowserService(), _storage);
                bool completed = false;
                vm.Completed += (s, e) => completed = true;
                vm.ViewLoadedCommand.Execute(null);

                vm.ChangeStepCommand.Execute(Forward(vm, isNext: true));
                Assert.Equal(StartScanLocalViewModel.SelectFolders, vm.CurrentStep);
                // With no folder checked, the wizard does not complete and shows the error.
                vm.ChangeStepCommand.Execute(Forward(vm));
                Assert.False(completed);
                Assert.Equal("Please select at least one folder", vm.Error);

                var folder = new FolderItem(root, "root");
                bool expanded = false;
                // Expanding fills Items in the order a, b and then calls Completed.
                vm.ExpandCommand.Execute(new ExpandCommandContext { DirectoryItem = folder, Completed = c => expanded = true });
                Assert.True(expanded);
                Assert.Equal(new[] { "a", "b" }, folder.Items.Select(f => f.Name));

                var b = folder.Items[1];
                // The stored result lists b, then a: the children checked before and after the
                // root survive when the root is unchecked, and the inner folder is covered by b,
                // so only topmost folders are kept.
                vm.CheckItemCommand.Execute(b);
                vm.CheckItemCommand.Execute(folder);
                vm.CheckItemCommand.Execute(folder.Items[0]);
                vm.UncheckItemCommand.Execute(folder);
                vm.ExpandCommand.Execute(new ExpandCommandContext { DirectoryItem = b });
                vm.CheckItemCommand.Execute(b.Items[0]);
                // The ScanCriticalAreas value is carried into the stored options.
                vm.ScanCriticalAreas = false;
                vm.ChangeStepCommand.Execute(Forward(vm));

                Assert.True(completed);
                var options = _storage.GetValue<CustomScanOptions>("CustomScanOptions");
                Assert.Equal(new[] { b.Path, folder.Items[0].Path }, options.FolderItems.Select(f => f.Path));
                Assert.False(options.ScanCriticalAreas);
                Assert.Equal(ETargetsDiscovererType.Local, _storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription").Type);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task DomainWizardWithoutADirectoryShowsTheErrorAndStays()
        {
            // Only where no directory can answer, so nothing leaves this machine: outside Windows,
            // or on a Windows machine outside any domain.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && IPGlobalProperties.GetIPGlobalProperties().DomainName != "")
                return;
            var vm = new StartScanDomainViewModel(new TargetsDiscoveryService(), _storage);

            vm.ViewLoadedCommand.Execute(null);
            // The error appears asynchronously after loading, and Items stays null.
            await Until(() => !vm.IsBusy && vm.Error != null);
            Assert.Null(vm.Items);

            // Going forward keeps the SelectTargets step with an error and writes no source
            // description.
            vm.ChangeStepCommand.Execute(Forward(vm));
            Assert.Equal(StartScanDomainViewModel.SelectTargets, vm.CurrentStep);
            Assert.Equal("Please select at least one item", vm.Error);
            Assert.Null(_storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription"));
        }
    }
}
