using FAT.Application.Models;

namespace APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets
{
    /// <summary>
    /// One computer found by the automatic discovery, shown as a row of the discovery results.
    /// </summary>
    public class DeploymentTarget : DomainObject
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(@"IsSelected");
            }
        }

        public string Name { get; set; }

        public string IPAddress { get; set; }

        public bool IsOnline { get; set; }

        public bool IsLocal { get; set; }
    }
}
