using System;

namespace ElneRa.Regions
{
    /// <summary>
    /// Puts a view of the given type into the named region while the marked view is active.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependentViewAttribute : Attribute
    {
        public DependentViewAttribute(string region, Type type)
        {
            Region = region;
            Type = type;
        }

        public string Region { get; }

        public Type Type { get; }
    }
}
