namespace Valkyrie.WebApiProvider.Enums
{
    /// <summary>
    /// Category ids as the service numbers them (category_ids). Nothing here names one.
    /// </summary>
    public enum FileCategories
    {
    }
}
