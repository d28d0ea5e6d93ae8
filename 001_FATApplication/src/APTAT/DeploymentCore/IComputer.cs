namespace APTAT.DeploymentCore
{
    /// <summary>
    /// A computer a scan can target.
    /// </summary>
    public interface IComputer
    {
        bool IsLocalComputer { get; }
    }
}
