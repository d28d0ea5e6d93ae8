namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Form fields of an automatic upload: the api key alone; the file is the multipart body.
    /// </summary>
    public class SubmitToAutomaticRequest : RequestBase
    {
    }
}
