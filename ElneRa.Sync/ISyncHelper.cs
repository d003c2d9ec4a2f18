/*
 * Sync contract with two steps: an awaitable image upload taking a cloud Group, and a synchronous
 * structure-preparation step taking the model ProjectGroup.
 */
using System;
using System.Threading.Tasks;
using ElneRa.Core.Models;

namespace ElneRa.Sync
{
    public interface ISyncHelper
    {
        Task UploadLocalImagesAsync(ElneRa.Core.Cloud.Group projectGroup);
        void ReadyStructureForSync(ProjectGroup projectGroup, Guid projectId, Guid parentId, int groupDisplayOrder);
    }
}
