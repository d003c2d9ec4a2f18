/*
 * Project is a bindable project holding site and sync details, a name and description, and a tree
 * of ProjectGroup items under MainGroups. Its bolt and group views walk that tree through each
 * group's descendants. The constructor gives the project a new Id and an empty group list, then
 * subscribes to the bolt-count-changed event through the global ServiceLocator, so the locator
 * must be set up before any Project is built. Each time that event fires, BoltCount is re-raised
 * for bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElneRa.Core.Events;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Mvvm;
using CommonServiceLocator;

namespace ElneRa.Core.Models
{
    public class Project : BindableBase 
    {
        private int _version;
        private DateTimeOffset _modifiedDate;
        private Guid _siteId;
        private string _siteName;
        private string _lastSyncedBy;
        private string _projectName;
        private string _projectDescription;
        private ObservableCollection<ProjectGroup> _mainGroups;

        public int Version
        {
            get => this._version;
            set => this.SetProperty(ref this._version, value);
        }

        public int DisplayOrder { get; set; }

        public DateTimeOffset ModifiedDate
        {
            get => this._modifiedDate;
            set
            {
                this.SetProperty(ref this._modifiedDate, value);
            }
        }

        public Guid SiteId
        {
            get => this._siteId;
            set => this.SetProperty(ref this._siteId, value);
        }

        public string SiteName
        {
            get => this._siteName;
            set => this.SetProperty(ref this._siteName, value);
        }

        public string LastSyncedBy
        {
            get => this._lastSyncedBy;
            set => this.SetProperty(ref this._lastSyncedBy, value);
        }

        public string ProjectName
        {
            get => this._projectName;
            set => this.SetProperty(ref this._projectName, value);
        }

        public string ProjectDescription
        {
            get => this._projectDescription;
            set => this.SetProperty(ref this._projectDescription, value);
        }

        public ObservableCollection<ProjectGroup> MainGroups
        {
            get => this._mainGroups;
            set => this.SetProperty(ref this._mainGroups, value);
        }

        [JsonIgnore]
        public IEnumerable<ProjectGroup> MaingroupDescendants => 
            this.MainGroups.SelectMany(child => child.Descendants);

        public Guid Id { get; set; }

        private bool _saved;

        public bool Saved
        {
            get => this._saved;
            set => this.SetProperty(ref this._saved, value);
        }

        private bool _localOnly;

        public bool LocalOnly
        {
            get => this._localOnly;
            set => this.SetProperty(ref this._localOnly, value);
        }


        /// <summary>
        /// This is the only constructor, so Json.NET also runs it on load, after which stored
        /// values overwrite the new Id and group list.
        /// </summary>
        public Project(string projectName)
        {
            this.ProjectName = projectName;
            this.MainGroups = new ObservableCollection<ProjectGroup>();
            this.Id = Guid.NewGuid();
            IEventAggregator eventAggregation = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregation.GetEvent<BoltCountChangedEvent>()
                .Subscribe(this.BoltCountChangedEventHandler);
        }

        private void BoltCountChangedEventHandler()
        {
            this.RaisePropertyChanged("BoltCount");
        }

        [JsonIgnore]
        public string BoltCount => 
            $"[{this.MainGroups.Sum(m => m.BoltCount)}]";


        [JsonIgnore]
        public IEnumerable<Bolt> BoltDescendants =>
            this.MainGroups.SelectMany(child => child.BoltDescendants);

        public Dictionary<string, string> ExtraData { get; set; }

    }
}
