/*
 * Event data holding one flag, IsProxyError, set by the constructor and settable later.
 */
namespace APTAT.Application.Services.EventArgs
{
    public class CancelEventArgs : System.EventArgs
    {
        public CancelEventArgs(bool isProxyError)
        {
            IsProxyError = isProxyError;
        }

        public bool IsProxyError { get; set; }
    }
}
