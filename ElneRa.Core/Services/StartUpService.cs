/*
 * Gates startup on an encrypted startup.zip beside the executable, which ties a saved key to this
 * machine's hardware ID and records which tags are allowed. Activation happens either through
 * CheckPassword, which grants all tags, or through LoadAndVerifyTagFile, which collects tags from
 * spreadsheets inside a supplied zip. Both persist a StartupData record through the inherited
 * Save. HasBeenSetAndIsValid re-reads and decrypts that record on every access and, when key and
 * device ID match, refreshes HasAllTags and AllowedTags, so callers should read it before relying
 * on those two properties.
 */
using System;
using DeviceId;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using System.Data;
using ExcelDataReader;
using Ionic.Zlib;
using System.Linq;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace ElneRa.Core.Services
{
    public class StartUpService : ZipConsumer, IStartUpService
    {
        private const string Key = "STARTUP_KEY_PLACEHOLDER";
        private const string fileName = "startup.zip";
        /// <summary>
        /// Shape of the JSON stored as bc.json inside startup.zip; renaming these properties would
        /// stop previously saved files from filling them when deserialised.
        /// </summary>
        private class StartupData
        {
            public string Key { get; set; }
            public string DeviceId { get; set; }
            public bool AllowAll { get; set; }
            public IEnumerable<string> AllowedTags { get;  set; }
        }

        /// <summary>
        /// Not cached: every read hits the disk, decrypts the file and may overwrite HasAllTags and
        /// AllowedTags.
        /// </summary>
        public bool HasBeenSetAndIsValid => CheckStartupFileValidity();

        private bool CheckStartupFileValidity()
        {
            var file = new FileInfo(DefaultPath(fileName));
            if (!file.Exists)
                return false;

            var contents = GetZippedObject<StartupData>(fileName, Key);
            //now we have an object with our contents so just load
            var isValid = contents.Key == Key && contents.DeviceId == DeviceId();
            if (isValid)
            {
                HasAllTags = contents.AllowAll;
                // When all tags are allowed, AllowedTags is left untouched, so it keeps whatever
                // value it already had, which is null on a fresh instance.
                if (!HasAllTags)
                {
                    AllowedTags = contents.AllowedTags;
                }
            }
            else
            {
                // Logs only which comparison failed, as true or false, not the compared values.
                Logger.Log($"We tried to start but key is {contents.Key == Key} and DeviceId is {DeviceId() == contents.DeviceId}");
            }

            return isValid;
        }

        public bool HasAllTags { get; private set; }

        public IEnumerable<string> AllowedTags { get; private set; }

        public bool LoadAndVerifyTagFile(string zipFileName, string password)
        {
            var allowedTags = new List<string>();

            StartupData toSave;
            // The caller must supply the same Key that encrypts the startup file; otherwise
            // nothing is read or saved.
            if (password != Key)
            {
                Logger.Log("Could not LoadAndVerifyTagFile because key was wrong");
                return false;
            }

            try
            {

                using (var zip = ZipFile.Read(zipFileName))
                {
                    // Only entries whose attributes are exactly Archive and whose name contains
                    // the case-sensitive text xls are read, so both .xls and .xlsx names match,
                    // while entries carrying other attribute flags are skipped.
                    foreach (var entry in zip.Entries.Where(e => e.Attributes == FileAttributes.Archive && e.FileName.Contains("xls")))
                    {
                        using (var stream = new MemoryStream())
                        {
                            entry.Extract(stream);
                            using (var reader = ExcelReaderFactory.CreateReader(stream))
                            {
                                // With the first row used as headers, a column whose header
                                // contains serial in any case, such as Serial No, is dropped,
                                // while a column with an empty header is kept because the null
                                // check falls back to false.
                                var conf = new ExcelDataSetConfiguration
                                {
                                    ConfigureDataTable = _ => new ExcelDataTableConfiguration
                                    {
                                        // Gets or sets a callback to determine whether to include the specific
                                        // column in the DataTable. Called once per column after reading the 
                                        // headers.
                                        FilterColumn = (rowReader, columnIndex) => !(rowReader[columnIndex]?.ToString().ToLower().Contains("serial") ?? false)

                                        // Gets or sets a value indicating whether to use a row from the 
                                        // data as column names.
                                        ,UseHeaderRow = true
                                    }
                                };

                                // The result of each spreadsheet will be created in the result.Tables
                                var result = reader.AsDataSet(conf);

                                foreach (DataTable table in result.Tables)
                                {
                                    foreach (DataRow row in table.Rows)
                                    {
                                        foreach (var item in row.ItemArray)
                                        {
                                            var cellText = item.ToString();
                                            // Only cell texts longer than ten characters count as
                                            // tags: a 12-character code is kept, a value such as
                                            // 42 is ignored, and duplicates are not removed.
                                            if (cellText.Length > 10)
                                            {
                                                allowedTags.Add(cellText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // Any read or parse failure aborts the whole import, so tags gathered from earlier
                // entries are discarded and nothing is saved.
                Logger.Log(ex);
                return false;
            }

            // An archive yielding no qualifying cells counts as failure and leaves the existing
            // startup file untouched.
            if (allowedTags.Count == 0)
                return false;

            toSave = new StartupData {Key = password, DeviceId = DeviceId(), AllowAll = false, AllowedTags = allowedTags};

            Save(fileName, toSave, Key);

            // HasAllTags is not reset here, so an instance that was previously granted all tags
            // keeps reporting true until HasBeenSetAndIsValid reloads the file.
            AllowedTags = allowedTags;

            return true;
        }

        public bool CheckPassword(string password)
        {
            if (password == Key)
            {
                // AllowedTags is left unset and is saved as null; the validity check relies on
                // AllowAll instead.
                var toSave = new StartupData { Key = password, DeviceId = DeviceId(),AllowAll = true};
                Save(fileName, toSave, Key);
                HasAllTags = true;
                return true;
            }

            return false;
        }

        private static string DeviceId()
        {
            // Combines the MAC address, processor ID and motherboard serial number, so a change to
            // any of these changes the ID and invalidates an already saved startup file.
            return new DeviceIdBuilder().AddMacAddress(false, false).AddProcessorId().AddMotherboardSerialNumber().ToString();
        }
    }
}
