/*
 * Shows companion views in other regions while a view is active in the region this behavior is
 * attached to. OnAttach subscribes to the region's ActiveViews. When a view is added there, the
 * views named by its DependentViewAttributes are fetched or built and given its DataContext, then
 * added to their regions and activated. When it is removed, those views are removed from their
 * regions again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ElneRa.Core;
using Prism.Regions;

namespace ElneRa.Regions
{
    /// <summary>
    /// When a view carrying DependentViewAttribute becomes active, its dependent views are created,
    /// share its DataContext and are shown in their regions; they are removed when it is deactivated.
    /// </summary>
    public class DependentViewRegionBehavior : RegionBehavior
    {
        /// <summary>
        /// Keyed by the active view object itself, so each view builds its dependents once and
        /// later activations reuse the same instances.
        /// </summary>
        private readonly Dictionary<object, List<DependentViewInfo>> _dependentViewCache = new Dictionary<object, List<DependentViewInfo>>();

        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += ActiveViews_CollectionChanged;
        }

        private void ActiveViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; any other change, such as Reset, leaves the
            // dependent views where they are.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newView in e.NewItems)
                {
                    if (!_dependentViewCache.TryGetValue(newView, out var dependentViews))
                    {
                        // Inherited attributes count too, and one view may carry several.
                        // Activator needs a public parameterless constructor on each named type.
                        dependentViews = newView.GetType().GetCustomAttributes(typeof(DependentViewAttribute), true)
                            .Cast<DependentViewAttribute>()
                            .Select(attribute => new DependentViewInfo { Region = attribute.Region, View = Activator.CreateInstance(attribute.Type) })
                            .ToList();
                        _dependentViewCache[newView] = dependentViews;
                    }

                    foreach (var dependentView in dependentViews)
                    {
                        // The DataContext is copied on every activation, not only when the
                        // dependents are built, so a view that changed its DataContext passes the
                        // new one on.
                        if (newView is ISupportDataContext from && dependentView.View is ISupportDataContext to)
                        {
                            to.DataContext = from.DataContext;
                        }

                        Region.RegionManager.Regions[dependentView.Region].Add(dependentView.View);
                        Region.RegionManager.Regions[dependentView.Region].Activate(dependentView.View);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldView in e.OldItems)
                {
                    // A view that was never activated through this behavior has no cache entry and
                    // is skipped.
                    if (!_dependentViewCache.TryGetValue(oldView, out var dependentViews)) continue;

                    foreach (var dependentView in dependentViews)
                    {
                        Region.RegionManager.Regions[dependentView.Region].Remove(dependentView.View);
                    }
                }
            }
        }
    }
}
