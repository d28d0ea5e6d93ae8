/*
 * Gives the user's regional settings, read at each call so a change shows in the next report.
 */
using System.Globalization;

namespace FAT.Application.Services
{
    public class CultureInfoProvider : ICultureInfoProvider
    {
        public CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
    }
}
