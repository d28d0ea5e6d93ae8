namespace FAT.Application.Models
{
    /// <summary>
    /// The proxy part of the Options window.
    /// </summary>
    public interface IProxySettingsViewModel
    {
        bool UseProxy { get; set; }

        string Address { get; set; }

        string Port { get; set; }

        string User { get; set; }

        string Password { get; set; }

        /// <summary>
        /// Applies the values to the web calls and stores them.
        /// </summary>
        void Apply();

        /// <summary>
        /// Restores the stored values and applies them; changes nothing when none are stored.
        /// </summary>
        void Load();
    }
}
