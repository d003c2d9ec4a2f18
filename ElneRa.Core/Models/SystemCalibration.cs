/*
 * Table-storage row for a device calibration record, holding a device id, a time and a user. The
 * repository keys it by device id in RowKey.
 */
using System;
using Microsoft.Azure.Cosmos.Table;
namespace ElneRa.Core.Models
{
    public class SystemCalibration : TableEntity
    {
        public string DeviceID { get; set; }

        public DateTime CalibrationTime { get; set; }

        public string UserId { get; set; }


        public SystemCalibration()
        {
        }
    }
}
