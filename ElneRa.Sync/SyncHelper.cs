/*
 * Prepares a local project tree for cloud sync and uploads local images that are waiting to be
 * sent. UploadLocalImagesAsync walks the cloud group tree depth first. For each group it looks up
 * the local project group by the cloud group's Id, sends that group's pending images in a single
 * upload call, and then removes their paths from the local list. ReadyStructureForSync recursively
 * stamps display order, parent reference and project reference on the local groups. It then
 * numbers the bolts and their elongations and gives a new Guid to any whose Id is empty.
 */
using ElneRa.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneRa.Core;
using ElneRa.Core.Cloud;
using ElneRa.Core.Services;
using Bolt = ElneRa.Core.Models.Bolt;
using Elongation = ElneRa.Core.Models.Elongation;

namespace ElneRa.Sync
{
    public class SyncHelper : ISyncHelper
    {
        private readonly IApiService _apiService;
        private readonly IProjectsService _projectsService;

        public SyncHelper(IApiService apiService, IProjectsService projectsService)
        {
            _apiService = apiService;
            _projectsService = projectsService;
        }
        public async Task UploadLocalImagesAsync(ElneRa.Core.Cloud.Group projectGroup)
        {
            try
            {
                if (projectGroup.Children.Any())
                {
                    foreach (var child in projectGroup.Children)
                    {
                        await UploadLocalImagesAsync(child);
                        await HandleLocalImagesInGroupAsync(child);
                    }
                }

                await HandleLocalImagesInGroupAsync(projectGroup);
            }
            catch (Exception e)
            {
                // Any exception ends the rest of the traversal; it is logged and not rethrown.
                Logger.Log("Could not upload image", e);
            }
        }

        private async Task HandleLocalImagesInGroupAsync(ElneRa.Core.Cloud.Group cloudProjectGroup)
        {
            // The local group is found through the cloud group's Id, so the two trees must share
            // Ids.
            var projectGroup = _projectsService.GetProjectGroupFromReference(cloudProjectGroup.Id);
            // Only paths containing "ImageForUpload" count as pending.
            string[] locals = projectGroup.DocumentationImages.Where(str => str.Contains("ImageForUpload")).ToArray();
            if (locals.Any())
            {
                List<FileParameter> files = new List<FileParameter>();
                try
                {
                    foreach (var local in locals)
                    {
                        // These streams belong to the files list; the finally block disposes them
                        // even if a later file fails to open or the upload throws.
                        var fs = new System.IO.FileStream(local, System.IO.FileMode.Open);

                        // The upload name is the text after the last backslash, so
                        // "C:\imgs\ImageForUpload1.jpg" is sent as "ImageForUpload1.jpg".
                        var split = local.Split('\\').Last();
                        files.Add(new FileParameter(fs, split, "image/jpg"));
                    }

                    await _apiService.UploadImage(cloudProjectGroup.Id, files);
                    // Paths are removed only after the upload returns without throwing, so after a
                    // failure they stay pending.
                    foreach (var local in locals)
                        projectGroup.DocumentationImages.Remove(local);
                }
                finally
                {
                    foreach (var file in files)
                    {
                        file.Data.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The group and all its descendants get projectId. Siblings are numbered from 0 in list
        /// order, and the group's own Id is never assigned here.
        /// </summary>
        public void ReadyStructureForSync(ProjectGroup projectGroup, Guid projectId, Guid parentId,int groupDisplayOrder)
        {
            projectGroup.DisplayOrder = groupDisplayOrder;
            projectGroup.ParentReference = parentId;
            projectGroup.ProjectReference = projectId;
            if (projectGroup.Children.Any())
            {
                groupDisplayOrder = 0;
                foreach (var p in projectGroup.Children)
                {
                    // Each child's ParentReference becomes this group's Id; three children get
                    // DisplayOrder 0, 1 and 2.
                    ReadyStructureForSync(p, projectId,projectGroup.Id, groupDisplayOrder);

                    groupDisplayOrder++;
                }
            }

            // Bolt numbering is separate from child group numbering and also starts at 0.
            var boltDisplayOrder = 0;
            foreach (var bolt in projectGroup.Bolts)
            {
                TraverseBolts(bolt, boltDisplayOrder);

                boltDisplayOrder++;
            }
        }

        private static void TraverseBolts(Bolt bolt,int boltDisplayOrder)
        {
            bolt.DisplayOrder = boltDisplayOrder;
            // The Id is filled in before the elongations are walked, so they never receive an
            // empty BoltId.
            if (bolt.Id == Guid.Empty)
                bolt.Id = Guid.NewGuid();

            int curIndex = 0;
            foreach (var elongation in bolt.Elongations)
            {
                TraverseElongations(elongation, curIndex,bolt.Id);

                curIndex++;
            }
        }

        private static void TraverseElongations(Elongation elongation, int displayOrder, Guid boltId)
        {
            elongation.DisplayOrder = displayOrder;
            // BoltId is overwritten every time, which ties the elongation to whichever bolt holds
            // it.
            elongation.BoltId = boltId;
            if (elongation.Id == Guid.Empty)
                elongation.Id = Guid.NewGuid();
        }
    }
}
