using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APTAT.DeploymentUx.Directory;
using FAT.Application.Models;

namespace FAT.Application.Services
{
    /// <summary>
    /// Finds scan targets: workgroups and their computers, the computers of the Active Directory
    /// domain, and the computers that answer at network addresses. The completion events are
    /// raised on the caller's synchronization context; their UserState is the caller's
    /// OperationContext, and a failure arrives as the args' Exception, never as a throw.
    /// </summary>
    public interface ITargetsDiscoveryService
    {
        event EventHandler<GetDirectoryItemsEventArgs> GetWorkgroupCompleted;

        event EventHandler<GetByIpAddressEventArgs> GetByIpAddressesCompleted;

        Task<GetDirectoryItemsEventArgs> GetWorkgroups(object userState);

        void GetWorkgroup(string workgroupName, DirectoryItem parent, OperationContext context);

        /// <summary>
        /// Null when it cannot be determined.
        /// </summary>
        string GetCurrentWorkgroupName();

        Task<GetDirectoryItemsEventArgs> GetDomainComputers(object userState);

        /// <summary>
        /// This machine's own IPv4 subnets as (network address, mask) pairs.
        /// </summary>
        Task<IEnumerable<Tuple<string, string>>> GetTargetRanges();

        void GetByIpAddresses(IEnumerable<IpAddressWrapper> addresses, Action<bool> canUseCurrentCredentials, OperationContext context);
    }
}
