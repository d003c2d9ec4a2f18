/*
 * Named bindable group of untyped items. The list starts empty, and neither Name nor Data raises
 * change notifications.
 */
using System.Collections.Generic;
using Prism.Mvvm;
namespace ElneRa.Core.Models.Recycle
{
    public class RecycleGroup : BindableBase
    {
        public string Name { get; set; }

        public List<object> Data { get; set; }

        public RecycleGroup(string name)
        {
            Data = new List<object>();
            Name = name;
        }
    }
}
