/*
 * Holds an import's overall success flag and its messages.
 */
using System.Collections.Generic;

namespace ElneRa.Core.Models
{
    public class ImportResult
    {
        public bool AllGood { get; set; }
        public IEnumerable<string> Messages { get; set; }
    }
}
