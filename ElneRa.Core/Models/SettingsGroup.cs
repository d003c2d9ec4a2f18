/*
 * Bundles a named settings group, its id and a key-value store.
 */
namespace ElneRa.Core.Models
{
    using Prism.Mvvm;
    using System.Collections.Generic;

    public class SettingsGroup : BindableBase
    {
        public string Name { get; set; }
        public SettingGroupNames Id { get; set; }
        public Dictionary<string, object> Data { get; set; }

        /// <summary>
        /// Data starts empty, so callers can add entries without a null check.
        /// </summary>
        public SettingsGroup(string name, SettingGroupNames id)
        {
            this.Data = new Dictionary<string, object>();
            this.Name = name;
            this.Id = id;
        }
    }
}
