namespace APTAT.DeploymentCore.Directory
{
    /// <summary>
    /// How the targets of a scan were chosen: this computer, a workgroup, network addresses or an
    /// Active Directory domain.
    /// </summary>
    public enum ETargetsDiscovererType
    {
        Local,
        Workgroup,
        Network,
        Domain
    }
}
