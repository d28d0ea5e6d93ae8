/*
 * A file's SHA-1 with its FLS verdict or its Valkyrie result (FileVerdictContext), as
 * GetModifiedResultsForOperationEventArgs carries it. Nothing reads its members.
 */
namespace APTAT.Application.Models.Apt
{
    public interface IFileVerdictContext
    {
    }
}
