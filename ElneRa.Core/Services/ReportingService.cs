/*
 * Exports a project's bolts to a semicolon-delimited CSV file with one row per bolt. DoCsvReport
 * builds the header from the largest elongation count among all bolts. It writes a separator hint
 * line and the header, then hands each main group to RenderGroup. RenderGroup recurses through the
 * group tree, writing child groups before the group's own bolts. Every row carries the name of the
 * main group it sits under.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using CsvHelper;
using NaturalSort.Extension;

namespace ElneRa.Core.Services
{
    public class ReportingService : IReportingService
    {
        private readonly IProjectsService _projectsService;

        public ReportingService(IProjectsService projectsService)
        {
            _projectsService = projectsService;
        }

        public void DoCsvReport(Project project, string filePath)
        {
            //need to generate the header
            int maxNumberOfElongations = project.BoltDescendants.Select(b => b.Elongations.Count).DefaultIfEmpty(0).Max();
            // Each elongation index adds six columns, so if the busiest bolt has 2 elongations
            // this yields 12 columns (name_0 … temp_1) after the 10 fixed ones. DefaultIfEmpty(0)
            // keeps Max from throwing when the project has no bolts, leaving only the fixed
            // headers.
            var elongationsHeader = new List<string>();

            //generate the headers for the elongations
            for (int i = 0; i < maxNumberOfElongations; i++)
            {
                elongationsHeader.Add($"name_{i}");
                elongationsHeader.Add($"comment_{i}");
                elongationsHeader.Add($"length_{i}");
                elongationsHeader.Add($"date_{i}");
                elongationsHeader.Add($"gain_{i}");
                elongationsHeader.Add($"temp_{i}");
            }

            var headers = new[] { "Project", "Main group", "Level", "Part", "Bolt Name", "ApxLength", "Flange", "Washers", "Size", "Type" }.Concat(elongationsHeader).ToList();

            using (var streamWriter = new StreamWriter(filePath))
            using (var csv = new CsvWriter(streamWriter, System.Globalization.CultureInfo.InvariantCulture))
            {
                //write the separator hint
                csv.WriteField("sep=;", false);
                // The hint line holds a single unquoted field. The semicolon delimiter is set
                // before any multi-field record is written, so the data matches the sep=; hint
                // that spreadsheet programs read from the first line.
                csv.Configuration.Delimiter = ";";
                csv.NextRecord();

                //write the headers first
                foreach (var header in headers)
                {
                    csv.WriteField(header);
                }
                csv.NextRecord();

                foreach (var rootGroup in project.MainGroups)
                {
                    // The top-level group's LevelName is fixed here and passed unchanged through
                    // every nested level.
                    RenderGroup(rootGroup, csv, project, mainGroupName: rootGroup.LevelName);
                }
            }
        }

        /// <summary>
        /// Traversal is depth-first: a group's whole subtree is written before its own bolts. A row
        /// has the 10 fixed fields plus 6 per elongation, so bolts with fewer elongations than the
        /// widest one produce shorter rows than the header.
        /// </summary>
        public void RenderGroup(ProjectGroup group, CsvWriter csv, Project project, string mainGroupName)
        {
            //render the child groups first
            if (group.Children.Any())
            {
                foreach (var childGroup in group.Children)
                {
                    RenderGroup(childGroup, csv, project, mainGroupName);
                }
            }

            //now render the bolts
            var bolts = group.Bolts;

            // Natural, case-insensitive ordering places "B2" before "b10", where a plain ordinal
            // sort would put "b10" first.
            foreach (var bolt in bolts.OrderBy(b => b.BoltDisplayName, StringComparison.OrdinalIgnoreCase.WithNaturalSort()))
            {
                csv.WriteField(project.ProjectName);
                csv.WriteField(mainGroupName);
                csv.WriteField(group.Level);
                csv.WriteField(group.LevelName);
                csv.WriteField(bolt.BoltDisplayName);
                csv.WriteField(bolt.ApxLength);
                csv.WriteField(bolt.Flange);
                csv.WriteField(bolt.NrWashers);
                // An unselected size or type is written as an empty cell rather than its description.
                csv.WriteField(bolt.BoltSize == BoltSizes.NotSelected ? "" : bolt.BoltSize.Description());
                csv.WriteField(bolt.BoltType == BoltTypes.NotSelected ? "" : bolt.BoltType.Description());
                
                // Oldest first, so the _0 columns always hold a bolt's earliest elongation.
                foreach (var elongation in bolt.Elongations.OrderBy(e => e.Date))
                {
                    csv.WriteField(elongation.DisplayName);
                    // Quotes, semicolons and CRLF pairs are stripped from the comment so it cannot
                    // break the row. A null comment becomes an empty cell.
                    csv.WriteField(elongation.Comment != null ? elongation.Comment.Replace("\"", "").Replace(";", "").Replace("\r\n", "") : "");
                    csv.WriteField(elongation.Length.ToString("F"));
                    csv.WriteField(elongation.DateString);
                    csv.WriteField(elongation.GainString);
                    csv.WriteField(elongation.Temperature.ToString("F"));
                }

                csv.NextRecord();
            }
        }
    }
}
