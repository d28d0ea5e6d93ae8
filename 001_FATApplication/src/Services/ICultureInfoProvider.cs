/*
 * The culture the reports write their dates in.
 */
using System.Globalization;

namespace FAT.Application.Services
{
    public interface ICultureInfoProvider
    {
        CultureInfo CurrentCulture { get; }
    }
}
