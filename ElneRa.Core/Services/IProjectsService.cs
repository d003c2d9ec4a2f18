/*
 * Declares access to the projects and all their bolts, lookups of projects, groups and bolts by
 * id, reference or tag, and saving everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface IProjectsService
    {
        ObservableCollection<Project> Projects { get; set; }
        IEnumerable<Bolt> AllBolts { get; }
        ProjectGroup GetProjectGroupFromReference(Guid? parentReference);
        Project GetProjectFromId(Guid id);
        Bolt? GetBoltFromTagId(string codeForMeasurement);
        void SaveAll();
        ProjectGroup? GetProjectGroupContainingTag(string code);
    }
}
