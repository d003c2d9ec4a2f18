/*
 * Stores a whole Bolt as one indented JSON string in a table entity for the Azure.Data.Tables
 * client, keyed by the bolt's Tag under one fixed partition.
 */
using System;
using System.Collections.Generic;
using Azure;
using Microsoft.Azure.Cosmos.Table;
using Newtonsoft.Json;

namespace ElneRa.Core.Models
{
    public class PremeasurementEntity : Azure.Data.Tables.ITableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
        public string BoltData    { get; protected set; }

        /// <summary>
        /// The parameterless constructor lets the table client create instances when it reads
        /// entities back.
        /// </summary>
        public PremeasurementEntity() { }

        public PremeasurementEntity(Bolt bolt)
        {
            // Every entity shares this partition, so a second bolt with the same Tag maps to the
            // same row.
            PartitionKey = "notused";
            RowKey = bolt.Tag;
            
            BoltData = JsonConvert.SerializeObject(bolt, Formatting.Indented);
        }

        public void ReadEntity(IDictionary<string, EntityProperty> properties, OperationContext operationContext)
        {
            var item = TableEntity.ConvertBack<PremeasurementEntity>(properties, operationContext);
        }

    }

}
