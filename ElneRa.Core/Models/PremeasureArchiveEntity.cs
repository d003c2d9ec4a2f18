using System;
using Azure;
using Newtonsoft.Json;

namespace ElneRa.Core.Models
{
    /// <summary>
    /// Archive row of a pre-measured bolt that was used in a group: the bolt as JSON, keyed by its
    /// tag like PremeasurementEntity, with the audit string of who moved it.
    /// </summary>
    public class PremeasureArchiveEntity : Azure.Data.Tables.ITableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
        public string BoltData { get; set; }
        public string AuditInfo { get; set; }

        public PremeasureArchiveEntity() { }

        public PremeasureArchiveEntity(string auditString, Bolt bolt)
        {
            PartitionKey = "notused";
            RowKey = bolt.Tag;
            BoltData = JsonConvert.SerializeObject(bolt, Formatting.Indented);
            AuditInfo = auditString;
        }
    }
}
