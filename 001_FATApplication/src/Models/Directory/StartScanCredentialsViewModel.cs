/*
 * Runs a wizard step that collects deployment credentials. On first load it defaults to the
 * current domain account when one exists, and on every load it clears the password. Before any
 * step change it copies the login and password to the parent view model and, unless the domain
 * account is used, validates them, blocking the change on failure. Callers can turn on current
 * credentials when every target is the local computer.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using APTAT.DeploymentCore;
using FAT.Application.MarkupExtensions;
using FAT.Application.Models.ModelBase;
using FAT.Application.Services;

namespace FAT.Application.Models.Directory
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanCredentialsViewModel : WizardViewModel
    {
        private bool _useCurrentNameDetermined;
        public StartScanCredentialsViewModel()
        {
        }

        protected override void InvokeViewLoaded(object arg)
        {
            // The flag makes the domain default apply only once, so a choice the user makes later
            // survives reloads.
            if (!_useCurrentNameDetermined)
            {
                UseCurrentDomainForDeploy = HasCurrentDomainName;
                RaisePropertyChanged("UseCurrentCredentials");
                _useCurrentNameDetermined = true;
            }

            Password = null;
        }

        protected override void OnStepChanging(System.Action success, string previousStep, ChangeStepCommandContext context)
        {
            var parent = ParentViewModel;
            if (parent != null)
            {
                parent.Login = Login;
                parent.Password = Password;
                Error = null;

                string error;
                // Credentials are checked only when the current domain account is not used; a
                // failure leaves its message in Error and keeps the step.
                if (!UseCurrentDomainForDeploy && !parent.ValidateCredentials(out error))
                {
                    Error = error;
                    return;
                }
            }
            base.OnStepChanging(success, previousStep, context);
        }

        public void CheckIfCanUseCurrentCredentials(IEnumerable<IComputer> computers)
        {
            UseCurrentCredentials = IsOnlyLocalComputer(computers);
        }

        /// <summary>
        /// An empty sequence counts as local-only and returns true.
        /// </summary>
        private bool IsOnlyLocalComputer(IEnumerable<IComputer> computers)
        {
            foreach (IComputer computer in computers)
            {
                if (!computer.IsLocalComputer) return false;
            }
            return true;
        }

    }
}
