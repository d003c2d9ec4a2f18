/*
 * Bindable group-tree node: every edited property goes through SetProperty, so bound views
 * refresh. The Children and Bolts setters attach CollectionChanged handlers to whatever collection
 * they are given. Through those handlers, adding a sub group sets its Parent. A change to a
 * group's Children or Bolts re-announces that group's BoltCount, and a change to its own bolts
 * also publishes BoltCountChangedEvent through the service locator. BoltCount, Descendants and
 * Ancestors are computed on each read by walking the links, so they do not go stale, but each read
 * costs a full walk. Selection, expansion and the pending NewGroup are screen state kept out of
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CommonServiceLocator;
using ElneRa.Core.Events;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Mvvm;

namespace ElneRa.Core.Models
{
    /// <summary>
    /// A node of a project's group tree: sub groups in Children, bolts in Bolts. Parent links are
    /// not serialized; they are restored whenever a group is added to a Children collection.
    /// </summary>
    public class ProjectGroup : BindableBase
    {
        private string _levelName;
        private string _description;
        private string _saveComment;
        private string _pauseComment;
        private bool _selected;
        private bool _showChildren;
        private bool _addingNewSubGroup;
        private ProjectGroup _newGroup;
        private float _springConstant;
        private float _maxPretensionForce;
        private float _minPretensionForce;
        private float _minCharacteristicPretensionForce;
        /// <summary>
        /// Replaced only through the Children and Bolts setters, which move the change handlers to
        /// the new instance.
        /// </summary>
        private ObservableCollection<ProjectGroup> _children;
        private ObservableCollection<Bolt> _bolts;

        public ProjectGroup()
        {
            // Each group starts with a fresh Id. JSON loading can overwrite it through the public
            // setter.
            this.Id = Guid.NewGuid();
            this.Level = 1;
            // Going through the setters rather than the fields attaches the change handlers from
            // the start.
            this.Children = new ObservableCollection<ProjectGroup>();
            this.Bolts = new ObservableCollection<Bolt>();
            this.DocumentationImages = new ObservableCollection<string>();
        }

        /// <summary>
        /// A group without a parent is a main group of the project.
        /// </summary>
        public ProjectGroup(Guid projectReference, ProjectGroup parent, int index) : this()
        {
            this.ProjectReference = projectReference;
            this.ParentReference = parent?.Id;
            this.Parent = parent;
            // Level counts from 1 at a main group: a sub group of a level-2 group gets 3.
            this.Level = parent == null ? 1 : parent.Level + 1;
            this.DisplayOrder = index;
            this.UpdateModifiedDate();
        }

        public Guid Id { get; set; }

        public Guid ProjectReference { get; set; }

        public Guid? ParentReference { get; set; }

        public int DisplayOrder { get; set; }

        public int Level { get; set; }

        public DateTime? ModifiedUtcDateTime { get; set; }

        public string LevelName
        {
            get => this._levelName;
            set => this.SetProperty(ref this._levelName, value);
        }

        public string Description
        {
            get => this._description;
            set => this.SetProperty(ref this._description, value);
        }

        public string SaveComment
        {
            get => this._saveComment;
            set => this.SetProperty(ref this._saveComment, value);
        }

        public string PauseComment
        {
            get => this._pauseComment;
            set => this.SetProperty(ref this._pauseComment, value);
        }

        public float SpringConstant
        {
            get => this._springConstant;
            set => this.SetProperty(ref this._springConstant, value);
        }

        public float MaxPretensionForce
        {
            get => this._maxPretensionForce;
            set => this.SetProperty(ref this._maxPretensionForce, value);
        }

        public float MinPretensionForce
        {
            get => this._minPretensionForce;
            set => this.SetProperty(ref this._minPretensionForce, value);
        }

        public float MinCharacteristicPretensionForce
        {
            get => this._minCharacteristicPretensionForce;
            set => this.SetProperty(ref this._minCharacteristicPretensionForce, value);
        }

        public bool Sm2Import { get; set; }

        public ObservableCollection<ProjectGroup> Children
        {
            get => this._children;
            set
            {
                // The old collection is unhooked first, so its later edits no longer reach this
                // group. Assigning the same instance again ends with one handler, not two.
                if (this._children != null) this._children.CollectionChanged -= this.ChildrenChanged;
                // Null becomes an empty collection, so Children is never null.
                this.SetProperty(ref this._children, value ?? new ObservableCollection<ProjectGroup>());
                this._children.CollectionChanged += this.ChildrenChanged;
                // Groups already in the collection raise no Add event, so their Parent is set
                // here.
                foreach (var child in this._children) child.Parent = this;
            }
        }

        public ObservableCollection<Bolt> Bolts
        {
            get => this._bolts;
            set
            {
                if (this._bolts != null) this._bolts.CollectionChanged -= this.BoltsChanged;
                // Null becomes an empty collection, as for Children.
                this.SetProperty(ref this._bolts, value ?? new ObservableCollection<Bolt>());
                this._bolts.CollectionChanged += this.BoltsChanged;
                // SetProperty announces only Bolts, but a new collection changes the total as
                // well.
                this.RaisePropertyChanged(nameof(this.BoltCount));
            }
        }

        public ObservableCollection<string> DocumentationImages { get; set; }

        [JsonIgnore]
        public ProjectGroup Parent { get; private set; }

        [JsonIgnore]
        public bool Selected
        {
            get => this._selected;
            set => this.SetProperty(ref this._selected, value);
        }

        [JsonIgnore]
        public bool ShowChildren
        {
            get => this._showChildren;
            set => this.SetProperty(ref this._showChildren, value);
        }

        [JsonIgnore]
        public bool AddingNewSubGroup
        {
            get => this._addingNewSubGroup;
            set => this.SetProperty(ref this._addingNewSubGroup, value);
        }

        /// <summary>
        /// The sub group being edited under this group before it is added to Children.
        /// </summary>
        [JsonIgnore]
        public ProjectGroup NewGroup
        {
            get => this._newGroup;
            set => this.SetProperty(ref this._newGroup, value);
        }

        /// <summary>
        /// This group followed by every group below it, depth first.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ProjectGroup> Descendants =>
            new[] { this }.Concat(this.Children.SelectMany(child => child.Descendants));

        /// <summary>
        /// The parent first, up to the main group; empty for a main group.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ProjectGroup> Ancestors
        {
            get
            {
                for (var group = this.Parent; group != null; group = group.Parent)
                {
                    yield return group;
                }
            }
        }

        [JsonIgnore]
        public IEnumerable<Bolt> BoltDescendants => this.Descendants.SelectMany(group => group.Bolts);

        [JsonIgnore]
        public int BoltCount => this.BoltDescendants.Count();

        public void AddDocumentationImages(IEnumerable<string> images)
        {
            // Each Add raises the collection's own change event. The modified date is stamped
            // once, after all images are added.
            foreach (var image in images)
            {
                this.DocumentationImages.Add(image);
            }

            this.UpdateModifiedDate();
        }

        public void UpdateModifiedDate()
        {
            // UTC, so the stamp does not depend on the machine's time zone.
            this.ModifiedUtcDateTime = DateTime.UtcNow;
        }

        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for Remove and Reset, hence the empty array. Added or replacing
            // groups take this group as Parent.
            foreach (ProjectGroup child in e.NewItems ?? new ProjectGroup[0])
            {
                child.Parent = this;
            }

            // Added or removed sub groups may carry bolts, so the total is announced again.
            this.RaisePropertyChanged(nameof(this.BoltCount));
        }

        /// <summary>
        /// Tells the projects that a bolt count changed; needs the service locator, as Project does.
        /// </summary>
        private void BoltsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.BoltCount));
            // Published with no payload on every edit of this group's own Bolts, removals
            // included. The locator must be set up before any bolt is added or removed.
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<BoltCountChangedEvent>().Publish();
        }
    }
}
