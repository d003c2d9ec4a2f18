/*
 * Keeps removed objects in named groups and stores all groups as indented JSON in a hidden
 * Recycle.json beside the executable. The constructor reads the file, or starts with an empty list
 * when none exists, and a parse error is logged, shown and rethrown. Recycle files an object under
 * the display name of its type and rewrites the whole file each time.
 */
using ElneRa.Core.Models.Recycle;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace ElneRa.Core.Services
{
    public class RecycleService : IRecycleService
    {
        const string settingsFileName = "Recycle.json";
        List<RecycleGroup> RecycleGroups { get; }
        string filePath = "";
        public RecycleService(ILogger<RecycleService> logger)
        {
            filePath = Utilities.GetExecutionDirectory + @$"\{settingsFileName}";
            FileInfo info = new FileInfo(filePath);
            if (info.Exists)
            {
                try
                {
                    var fileData = File.ReadAllText(filePath);
                    RecycleGroups = JsonConvert.DeserializeObject<List<RecycleGroup>>(fileData);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "ctor");
                    MessageBox.Show("There is an error in the Recycle.json file, so we could not parse it");
                    throw;
                }
            }
            else
            {
                RecycleGroups = new List<RecycleGroup>(0);
            }
        }

        /// <summary>
        /// The group name comes from the DisplayNameAttribute of the type argument T, searched with
        /// inheritance, not from the runtime type of the object; T must carry that attribute.
        /// </summary>
        public void Recycle<T>(T trashObject)
        {
            var typeOfObject = typeof(T);

            var attr = typeOfObject.GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault() as DisplayNameAttribute;

            string TrashName = attr.DisplayName;

            // Adding a missing group before the Single lookup means the lookup finds exactly one
            // group when names in the list are unique.
            if (!RecycleGroups.Any(x => x.Name == TrashName))
            {
                RecycleGroups.Add(new RecycleGroup(TrashName));
            }

            var group = RecycleGroups.Single(s => s.Name == TrashName);

            group.Data.Add(trashObject);

            Save();
        }

        /// <summary>
        /// Clears the hidden attribute before writing, since File.WriteAllText fails on a hidden
        /// file, then hides the file again.
        /// </summary>
        public void Save()
        {
            string json = JsonConvert.SerializeObject(RecycleGroups, Formatting.Indented);

            if (File.Exists(filePath))
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
            }

            File.WriteAllText(filePath, json);

            File.SetAttributes(filePath, FileAttributes.Hidden);
        }
    }
   
}
