/*
 * Declares the asynchronous contract with a remote API: listing sites, exchanging projects and
 * groups, fetching offline accounts and user info, and reading or uploading group documentation
 * images.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElneRa.Core.Cloud;

namespace ElneRa.Core.Services
{
    public interface IApiService
    {
        Task<ICollection<SiteDto>> GetSitesAsync();
        /// <summary>
        /// Takes a site's projects and returns their sync information.
        /// </summary>
        Task<ICollection<SyncInfo>> Assess(Guid siteId, IEnumerable<Project> projects);
        Task<ICollection<Project>> GetProjectsById(IEnumerable<Guid> toDownload);
        Task<ICollection<Group>> GetGroupsById(IEnumerable<Guid> toDownload);
        Task Upload(Guid siteId, IEnumerable<Project> projects);

        Task<IEnumerable<Models.OfflineAccount>> GetOfflineAccounts(string userId);

        Task<string> GetUserInfo(string userId);
        Task<ICollection<string>> GetDocumentationImageUrlsOnGroup(Guid groupId);
        Task UploadImage(Guid groupId, IEnumerable<FileParameter> files);
    }
}
