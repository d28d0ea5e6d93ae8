using System.Linq;

namespace APTAT.DeploymentCore.Directory
{
    /// <summary>
    /// Where the scanned devices came from, stored by the wizards under "DevicesSourceDescription".
    /// </summary>
    public class DevicesSourceDescription
    {
        public ETargetsDiscovererType Type { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Joins the networks with ", ", each without its directory provider prefix, so
        /// "WinNT://WORKGROUP" reads "WORKGROUP".
        /// </summary>
        public static string GetNetworkDescription(string[] networks)
        {
            return string.Join(", ", networks.Where(n => !string.IsNullOrEmpty(n)).Select(n =>
            {
                int index = n.IndexOf("://", System.StringComparison.Ordinal);
                return index < 0 ? n : n.Substring(index + 3);
            }));
        }
    }
}
