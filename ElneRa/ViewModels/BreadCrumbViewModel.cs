/*
 * Maintains the breadcrumb trail bound by the view and whether it is shown. The trail starts with
 * two fixed placeholder entries. ShowBreadcrumbEvent rebuilds the trail from a BreadCrumbInfo,
 * using the projects service to resolve a bolt's group and project. HideBreadcrumbEvent only
 * clears the visibility flag and leaves the entries in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace ElneRa.ViewModels
{
    public class BreadCrumbViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IProjectsService _projectsService;

        public ObservableCollection<BreadCrumb> BreadCrumb { get; } =
            new ObservableCollection<BreadCrumb>();

        public BreadCrumbViewModel(IEventAggregator eventAggregator, 
            IProjectsService projectsService)
        {
            _eventAggregator = eventAggregator;
            _projectsService = projectsService;
            // These placeholder crumbs stay until the first show event that yields at least one
            // label. ShowBreadcrumb starts false, so they are not displayed before that.
            BreadCrumb.Add(new BreadCrumb("Flange 14"));
            BreadCrumb.Add(new BreadCrumb("Bolt 1")
            {
                IsLast = true

            });

            _eventAggregator.GetEvent<ShowBreadcrumbEvent>()
                .Subscribe(ShowBreadCrumb);
            _eventAggregator.GetEvent<HideBreadcrumbEvent>()
                .Subscribe(HideBreadcrumb);
        }

        private void HideBreadcrumb()
        {
            ShowBreadcrumb = false;
        }

        /// <summary>
        /// Labels are gathered from the most specific to the least specific, then reversed. For
        /// example, a bolt "B" in group "G" whose Ancestors yield "A", in project "P", gives [B, G,
        /// A, P]. Reversed, this becomes [P, A, G, B], shown as Projects, ..., P, A, G, B with B
        /// marked last.
        /// </summary>
        private void ShowBreadCrumb(BreadCrumbInfo obj)
        {
            var temp = new System.Collections.Generic.List<BreadCrumb>();
            if (obj.CustomBreadCrumb != null)
            {
                temp.Add(new BreadCrumb(obj.CustomBreadCrumb));
            }

            if (obj.Bolt != null)
            {
                temp.Add(new BreadCrumb(obj.Bolt.BoltDisplayName));
                var parentGroup = _projectsService.GetProjectGroupFromReference(
                    obj.Bolt.ParentGroupReference);
                temp.Add(new BreadCrumb(parentGroup.LevelName));
                temp.AddRange(parentGroup.Ancestors.Select(projectGroup => new BreadCrumb(projectGroup.LevelName)));

                var project = _projectsService.GetProjectFromId(obj.Bolt.ProjectReference);
                if (project != null)
                {
                    temp.Add(new BreadCrumb(project.ProjectName));
                }
            }

            // A ProjectGroup chain is appended even when a bolt chain was already added. Project
            // is used only when ProjectGroup is null.
            if (obj.ProjectGroup != null)
            {
                temp.Add(new BreadCrumb(obj.ProjectGroup.LevelName));
                temp.AddRange(obj.ProjectGroup.Ancestors.Select(projectGroup =>
                    new BreadCrumb(projectGroup.LevelName)));
                var project = _projectsService.GetProjectFromId(obj.ProjectGroup.ProjectReference);
                if (project != null) temp.Add(new BreadCrumb(project.ProjectName));
            }
            else if (obj.Project != null)
            {
                temp.Add(new BreadCrumb(obj.Project.ProjectName));
            }

            // With no labels collected, the current entries and visibility are left untouched.
            if (temp.Any())
            {
                ShowBreadcrumb = true;
                ResetBreadCrumb();
                // After reversing, the last element is the first label collected, which is the
                // most specific one (the custom label if present). That element gets IsLast.
                temp.Reverse();
                var last = temp.Last();
                last.IsLast = true;
                foreach (var breadCrumb in temp)
                {
                    BreadCrumb.Add(breadCrumb);
                }

            }
        }

        /// <summary>
        /// Clears the trail and reinserts the two fixed leading crumbs. It must run before the new
        /// labels are added, or they would end up in front of "Projects".
        /// </summary>
        private void ResetBreadCrumb()
        {
            BreadCrumb.Clear();
            BreadCrumb.Add(new BreadCrumb("Projects"));
            BreadCrumb.Add(new BreadCrumb("..."));
        }

        private bool _ShowBreadcrumb;

        public bool ShowBreadcrumb
        {
            get => _ShowBreadcrumb;
            set => SetProperty(ref _ShowBreadcrumb, value);
        }
    }
}
