/*
 * Values handed between the wizard steps and the scan, by key.
 */
namespace FAT.Application.Services
{
    public interface IStorageService
    {
        void SetValue(string key, object value);

        /// <summary>
        /// default(T) when nothing is stored under the key.
        /// </summary>
        T GetValue<T>(string key);
    }
}
