/*
 * STAND-IN for the scan agent on other computers. The real program installs its agent on a remote
 * computer and has it scan there; that deployment service (a server commanding other machines) is
 * not rebuilt here. This class reports every remote target as not reachable, with a message the
 * scan result shows. The local computer never goes through it.
 */
using FAT.Application.Models;

namespace FAT.Application.Services
{
    public class RemoteAgent
    {
        /// <summary>
        /// Offline when discovery found the computer offline, otherwise Failed: the agent cannot be
        /// deployed from this build.
        /// </summary>
        public ScanStage Scan(DeploymentItem target, out string message)
        {
            var name = string.IsNullOrEmpty(target.IPAddress) ? target.Name : $"{target.Name} ({target.IPAddress})";
            if (!target.IsOnline)
            {
                message = $"{name} is offline.";
                return ScanStage.Offline;
            }
            message = $"The scan agent could not be deployed to {name}: remote scanning is not available in this build.";
            return ScanStage.Failed;
        }
    }
}
