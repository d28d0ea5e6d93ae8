/*
 * Marks a page of the start-scan wizard (WizardViewModel and its subclasses).
 */
namespace FAT.Application.Models
{
    public interface IWizardStepViewModel
    {
    }
}
