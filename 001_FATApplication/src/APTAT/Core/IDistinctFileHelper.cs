/*
 * Chooses the files a scan looks up: drops what it does not scan and keeps each file once.
 */
using System.Collections.Generic;

namespace APTAT.Core
{
    public interface IDistinctFileHelper
    {
        IEnumerable<string> GetDistinctFiles(IEnumerable<string> filePaths);
    }
}
