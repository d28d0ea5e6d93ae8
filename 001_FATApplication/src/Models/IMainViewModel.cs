/*
 * What the wizard pages need from the main view model: the credentials they hand over and their
 * check, the current domain and the wizard that is showing.
 */
namespace FAT.Application.Models
{
    public interface IMainViewModel
    {
        string Login { get; set; }

        string Password { get; set; }

        string CurrentDomainName { get; }

        WizardStepEnum CurrentStep { get; set; }

        bool ValidateCredentials(out string errorMessage);
    }
}
