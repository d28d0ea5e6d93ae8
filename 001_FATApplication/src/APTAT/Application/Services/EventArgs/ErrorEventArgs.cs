/*
 * Carries an exception to event handlers; Error stays settable after construction.
 */
namespace APTAT.Application.Services.EventArgs
{
    public class ErrorEventArgs : System.EventArgs
    {
        public ErrorEventArgs(System.Exception error)
        {
            Error = error;
        }

        public System.Exception Error { get; set; }
    }
}
