/*
 * Declares loading several files into a single import result.
 */
using System.Collections.Generic;
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface ILegacyImportService
    {
        ImportResult Load(IEnumerable<string> fileNames);
    }
}
