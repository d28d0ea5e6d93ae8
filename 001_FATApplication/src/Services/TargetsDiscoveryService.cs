/*
 * Finds scan targets in three ways and returns each computer as a DirectoryItem built by
 * NewComputer, each with a new TargetUid. GetWorkgroups, GetDomainComputers and GetTargetRanges
 * return tasks, while GetWorkgroup and GetByIpAddresses return at once and report through their
 * Completed events. In the directory methods every exception is caught and carried in the result's
 * event args, so callers read the error there instead of catching it. Address discovery runs in
 * two stages: DiscoverAsync first turns the entries into a set of unique addresses, then pings
 * them with bounded parallelism and keeps the ones that answer or belong to this computer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using APTAT.DeploymentUx.Directory;
using FAT.Application.Models;

namespace FAT.Application.Services
{
    /// <summary>
    /// Workgroups through the "WinNT:" directory provider, the domain's computers through LDAP
    /// (both Windows only; elsewhere the call reports PlatformNotSupportedException), and network
    /// addresses by pinging each one. Work runs off the calling thread; results are posted back to
    /// the SynchronizationContext that was current at the call (or raised directly without one).
    /// </summary>
    public class TargetsDiscoveryService : ITargetsDiscoveryService
    {
        /// <summary>
        /// Each ping waits at most one second, so an address that never answers costs up to that
        /// long.
        /// </summary>
        private const int PingTimeoutMs = 1000;
        /// <summary>
        /// At most this many pings are in flight at once in DiscoverAsync; with 200 addresses, the
        /// 65th waits until one of the first 64 finishes.
        /// </summary>
        private const int ParallelPings = 64;

        /// <summary>
        /// Raised once per GetWorkgroup call, on the caller's synchronization context when there
        /// was one.
        /// </summary>
        public event EventHandler<GetDirectoryItemsEventArgs> GetWorkgroupCompleted;

        /// <summary>
        /// Raised once per GetByIpAddresses call, after the canUseCurrentCredentials callback, on
        /// the caller's synchronization context when there was one.
        /// </summary>
        public event EventHandler<GetByIpAddressEventArgs> GetByIpAddressesCompleted;

        /// <summary>
        /// The returned task does not fault: on success its args hold the workgroups, and on
        /// failure they hold the exception and no items; userState is passed through unchanged.
        /// </summary>
        public Task<GetDirectoryItemsEventArgs> GetWorkgroups(object userState)
        {
            return Task.Run(() =>
            {
                try
                {
                    RequireWindows("Workgroup discovery");
                    var items = new List<DirectoryItem>();
                    using (var root = new DirectoryEntry("WinNT:"))
                    {
                        foreach (DirectoryEntry entry in root.Children)
                        {
                            // Each enumerated child is disposed as soon as it is read, because
                            // every DirectoryEntry wraps its own ADSI COM object.
                            using (entry)
                            {
                                // Workgroups come back with an empty Items collection;
                                // GetWorkgroup, called with the workgroup as parent, returns their
                                // computers.
                                if (entry.SchemaClassName == "Domain")
                                    items.Add(new DirectoryItem { Name = entry.Name, LdapPath = entry.Path, Type = DirectoryItemType.Workgroup, Items = new ObservableCollection<DirectoryItem>() });
                            }
                        }
                    }
                    return new GetDirectoryItemsEventArgs(items, null, null, userState);
                }
                catch (Exception e)
                {
                    return new GetDirectoryItemsEventArgs(null, null, e, userState);
                }
            });
        }

        /// <summary>
        /// With a parent, its computers come back as the parent's children. Without one, the
        /// single result is the workgroup itself as the root, its computers already loaded.
        /// </summary>
        public void GetWorkgroup(string workgroupName, DirectoryItem parent, OperationContext context)
        {
            // Captured here on the calling thread, because inside Task.Run the current context is
            // normally null, and Post needs the caller's context to raise the event there.
            var sync = SynchronizationContext.Current;
            Task.Run(() =>
            {
                IEnumerable<DirectoryItem> items = null;
                Exception error = null;
                try
                {
                    RequireWindows("Workgroup discovery");
                    string path = "WinNT://" + workgroupName;
                    var computers = new List<DirectoryItem>();
                    using (var workgroup = new DirectoryEntry(path))
                    {
                        foreach (DirectoryEntry entry in workgroup.Children)
                        {
                            using (entry)
                            {
                                if (entry.SchemaClassName == "Computer")
                                    computers.Add(NewComputer(entry.Name, null, path));
                            }
                        }
                    }
                    // When there is a parent, the list keeps enumeration order; only the root form
                    // sorts the computers by name.
                    items = parent != null ? computers : new List<DirectoryItem>
                    {
                        new DirectoryItem { Name = workgroupName, LdapPath = path, Type = DirectoryItemType.Root, IsWorkgroup = true, Items = new ObservableCollection<DirectoryItem>(computers.OrderBy(c => c.Name)) }
                    };
                }
                catch (Exception e)
                {
                    // On failure items stays null and the event still fires, carrying the
                    // exception together with the same parent and context.
                    error = e;
                }
                Post(sync, () => GetWorkgroupCompleted?.Invoke(this, new GetDirectoryItemsEventArgs(items, parent, error, context)));
            });
        }

        public string GetCurrentWorkgroupName()
        {
            // Off Windows there is no WinNT provider, so the method returns null instead of
            // throwing.
            if (!IsWindows) return null;
            try
            {
                // Binds this computer's WinNT object; its Parent is the workgroup or domain it
                // belongs to, and that Name is returned, while any failure gives null.
                using (var computer = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer"))
                using (var workgroup = computer.Parent)
                {
                    return workgroup.Name;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Searches the domain this computer belongs to (its DNS domain) for computer objects.
        /// </summary>
        public Task<GetDirectoryItemsEventArgs> GetDomainComputers(object userState)
        {
            return Task.Run(() =>
            {
                try
                {
                    RequireWindows("Active Directory discovery");
                    // The domain suffix from this computer's IP configuration; when it is empty
                    // there is no domain, and this is reported as the error in the args.
                    string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                    if (string.IsNullOrEmpty(domain))
                        throw new InvalidOperationException("This computer is not a member of an Active Directory domain");
                    string path = "LDAP://" + domain;
                    var items = new List<DirectoryItem>();
                    // PageSize makes the search paged, so large domains are read 500 objects at a
                    // time, and only name and dNSHostName are loaded.
                    using (var root = new DirectoryEntry(path))
                    using (var searcher = new DirectorySearcher(root, "(objectCategory=computer)", new[] { "name", "dNSHostName" }) { PageSize = 500 })
                    using (var results = searcher.FindAll())
                    {
                        foreach (SearchResult result in results)
                        {
                            // A computer object without dNSHostName gets a null DnsName; every
                            // item's LdapPath is the domain path, not the object's own path.
                            var dnsName = result.Properties["dNSHostName"];
                            items.Add(NewComputer((string)result.Properties["name"][0], dnsName.Count > 0 ? (string)dnsName[0] : null, path));
                        }
                    }
                    return new GetDirectoryItemsEventArgs(items, null, null, userState);
                }
                catch (Exception e)
                {
                    return new GetDirectoryItemsEventArgs(null, null, e, userState);
                }
            });
        }

        public Task<IEnumerable<Tuple<string, string>>> GetTargetRanges()
        {
            return Task.Run(() => (IEnumerable<Tuple<string, string>>)NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address) && a.IPv4Mask != null && !a.IPv4Mask.Equals(IPAddress.Any))
                .Select(a => Tuple.Create(Mask(a.Address, a.IPv4Mask).ToString(), a.IPv4Mask.ToString()))
                .Distinct()
                .ToList());
        }

        /// <summary>
        /// Expands every entry to addresses (a name is resolved; this computer's name and localhost
        /// are the loopback address), pings each once and reports the computers that answered,
        /// this computer always among them when asked for. The callback hears whether all of them
        /// are this computer, just before the event. Nobody answering is reported as an error.
        /// </summary>
        public void GetByIpAddresses(IEnumerable<IpAddressWrapper> addresses, Action<bool> canUseCurrentCredentials, OperationContext context)
        {
            var sync = SynchronizationContext.Current;
            // The entries are copied on the calling thread, so the background work sees a fixed
            // list even if the caller's sequence changes afterwards.
            var entries = addresses.ToArray();
            Task.Run(async () =>
            {
                List<DirectoryItem> items = null;
                Exception error = null;
                try
                {
                    items = await DiscoverAsync(entries);
                    // An empty result becomes an error, so on success the list always holds at
                    // least one computer.
                    if (items.Count == 0)
                        throw new InvalidOperationException("No computer answered at the given network addresses");
                }
                catch (Exception e)
                {
                    error = e;
                }
                Post(sync, () =>
                {
                    // Called only on success; All is true only when every computer found is this
                    // one, e.g. when only localhost or this computer's own address was given.
                    if (error == null && canUseCurrentCredentials != null)
                        canUseCurrentCredentials(items.All(i => i.IsLocalComputer));
                    GetByIpAddressesCompleted?.Invoke(this, new GetByIpAddressEventArgs(items, error, context));
                });
            });
        }

        private static async Task<List<DirectoryItem>> DiscoverAsync(IpAddressWrapper[] entries)
        {
            // Every address of every interface, loopback and IPv6 included, counts as this
            // computer, so this computer's own LAN address is also marked local.
            var localAddresses = new HashSet<IPAddress>(NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address));
            // Each address appears once as a key; its value is the host name that led to it, or
            // null for entries given as addresses, and on a duplicate the first entry wins.
            var targets = new Dictionary<IPAddress, string>();
            foreach (var entry in entries)
            {
                if (entry.HostName == null)
                {
                    foreach (var address in entry.GetAddresses())
                        if (!targets.ContainsKey(address)) targets.Add(address, null);
                    continue;
                }
                // This computer's name or localhost maps to the loopback address without any DNS
                // lookup; other names resolve one after another to their first IPv4 address, and a
                // name that does not resolve is dropped without an error.
                IPAddress resolved = IsThisComputer(entry.HostName) ? IPAddress.Loopback : await ResolveAsync(entry.HostName);
                if (resolved != null && !targets.ContainsKey(resolved)) targets.Add(resolved, entry.HostName);
            }

            using (var throttle = new SemaphoreSlim(ParallelPings))
            {
                var found = await Task.WhenAll(targets.Select(async target =>
                {
                    // WaitAsync holds back the 65th and later pings until an earlier one releases,
                    // and finally releases the slot even when a ping or lookup throws.
                    await throttle.WaitAsync();
                    try
                    {
                        bool isLocal = IPAddress.IsLoopback(target.Key) || localAddresses.Contains(target.Key);
                        // A local address is kept even if the ping fails, so this computer is
                        // always listed when it was asked for.
                        if (!await PingAsync(target.Key) && !isLocal) return null;
                        // The name is the machine name for this computer, the given host name for
                        // named entries, and otherwise the reverse DNS name, which falls back to
                        // the address text.
                        string name = isLocal ? Environment.MachineName : target.Value ?? await ReverseLookupAsync(target.Key);
                        // For address entries DnsName repeats the name; the flags NewComputer set
                        // from the name are overwritten below from the ping result.
                        var item = NewComputer(name, target.Value ?? name, null);
                        item.IPAddress = target.Key.ToString();
                        item.IsOnline = true;
                        item.IsLocalComputer = isLocal;
                        item.IsSelected = true;
                        return item;
                    }
                    finally
                    {
                        throttle.Release();
                    }
                }));
                // Addresses that did not answer came back as null and are removed here.
                return found.Where(i => i != null).ToList();
            }
        }

        private static async Task<bool> PingAsync(IPAddress address)
        {
            try
            {
                using (var ping = new Ping())
                {
                    // Any status other than Success, a timeout included, counts as no answer.
                    return (await ping.SendPingAsync(address, PingTimeoutMs)).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                // Exceptions from Ping also count as no answer, so one failing address does not
                // fail the whole discovery.
                return false;
            }
        }

        private static async Task<IPAddress> ResolveAsync(string name)
        {
            try
            {
                // Only an IPv4 address is used; a name with only IPv6 addresses gives null, and
                // DiscoverAsync skips it.
                return (await Dns.GetHostAddressesAsync(name)).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
                // Only SocketException maps to null; any other exception reaches GetByIpAddresses
                // and becomes its reported error.
                return null;
            }
        }

        private static async Task<string> ReverseLookupAsync(IPAddress address)
        {
            try
            {
                return (await Dns.GetHostEntryAsync(address)).HostName;
            }
            catch (SocketException)
            {
                // An address with no reverse entry is named by its own text, e.g. 10.0.0.5.
                return address.ToString();
            }
        }

        private static DirectoryItem NewComputer(string name, string dnsName, string ldapPath)
        {
            // IsOnline is set to true only for this computer; every other computer starts with
            // IsOnline false.
            bool isLocal = IsThisComputer(name);
            // Each call creates a new TargetUid, so discovering the same computer twice yields two
            // distinct targets.
            return new DirectoryItem
            {
                Name = name,
                DnsName = dnsName,
                LdapPath = ldapPath,
                IsOnline = isLocal,
                IsLocalComputer = isLocal,
                Type = DirectoryItemType.Computer,
                TargetUid = Guid.NewGuid()
            };
        }

        private static bool IsThisComputer(string name)
        {
            // Case-insensitive match on the bare machine name or localhost; a fully qualified name
            // of this computer does not match.
            return string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase);
        }

        private static IPAddress Mask(IPAddress address, IPAddress mask)
        {
            byte[] bytes = address.GetAddressBytes(), maskBytes = mask.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++) bytes[i] &= maskBytes[i];
            return new IPAddress(bytes);
        }

        private static bool IsWindows
        {
            // True on NT-based Windows; any other platform ID makes the directory methods report
            // PlatformNotSupportedException.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static void RequireWindows(string what)
        {
            if (!IsWindows) throw new PlatformNotSupportedException(what + " needs the Windows directory services");
        }

        private static void Post(SynchronizationContext sync, Action action)
        {
            // SynchronizationContext.Post queues the action, so the event runs later on the
            // caller's context, such as the WPF UI thread; without a context it runs at once on
            // the pool thread.
            if (sync != null) sync.Post(_ => action(), null);
            else action();
        }
    }
}
