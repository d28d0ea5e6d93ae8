/*
 * The proxy of the program's web calls. Applying sets the process-wide
 * Valkyrie.WebApiProvider.ProxySettings.Proxy (read by every Valkyrie and statistics request) and
 * stores the values through IDataService under "proxy"; Load restores them at start. Addresses on
 * this machine never go through the proxy.
 */
using System;
using System.Net;
using FAT.Application.Services;
using Valkyrie.WebApiProvider;

namespace FAT.Application.Models
{
    public class ProxySettingsViewModel : IProxySettingsViewModel
    {
        private readonly IDataService _dataService;

        public ProxySettingsViewModel(IDataService dataService)
        {
            _dataService = dataService;
        }

        public bool UseProxy { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Empty or not a number: the port is taken from Address (default 80).
        /// </summary>
        public string Port { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public void Apply()
        {
            SetProxy();
            _dataService.SaveSettings("proxy", new StoredProxy { UseProxy = UseProxy, Address = Address, Port = Port, User = User, Password = Password });
        }

        public void Load()
        {
            var stored = _dataService.LoadSettings<StoredProxy>("proxy");
            if (stored == null)
                return;
            UseProxy = stored.UseProxy;
            Address = stored.Address;
            Port = stored.Port;
            User = stored.User;
            Password = stored.Password;
            SetProxy();
        }

        private void SetProxy()
        {
            if (!UseProxy || string.IsNullOrWhiteSpace(Address))
            {
                ProxySettings.Proxy = null;
                return;
            }
            // Throws UriFormatException for an address that is none.
            var address = Address.Trim();
            var uri = new UriBuilder(address.Contains("://") ? address : "http://" + address);
            int port;
            if (int.TryParse(Port, out port))
                uri.Port = port;
            var proxy = new WebProxy(uri.Uri) { BypassProxyOnLocal = true };
            if (!string.IsNullOrEmpty(User))
                proxy.Credentials = new NetworkCredential(User, Password);
            ProxySettings.Proxy = proxy;
        }

        /// <summary>
        /// The stored form of the values.
        /// </summary>
        public class StoredProxy
        {
            public bool UseProxy { get; set; }
            public string Address { get; set; }
            public string Port { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
        }
    }
}
