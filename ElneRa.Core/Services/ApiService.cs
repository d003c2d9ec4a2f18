/*
 * Every public call goes through the string-returning SendAsync, which builds the address from the
 * configured endpoint, attaches the current token and turns a failed status into an ApiException;
 * the generic overload then parses the answer body with Newtonsoft.Json. Request bodies come from
 * Json, except the image upload, which builds its own multipart content. The token is the one
 * state shared by all calls, and each request reads it when sent, so calls made before sign-in or
 * after logout go without an Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ElneRa.Core.Cloud;
using ElneRa.Core.Events;
using Newtonsoft.Json;
using Prism.Events;

namespace ElneRa.Core.Services
{
    /// <summary>
    /// Client of the cloud back end at the configured endpoint. Every call carries the access
    /// token of the signed-in user, which arrives with UserAuthenticatedEvent and is dropped on
    /// LogoutEvent; a non-success answer becomes an ApiException.
    /// </summary>
    public class ApiService : IApiService
    {
        /// <summary>
        /// One client is shared by every instance, so the token is set on each request message and
        /// never on the client's default headers.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly ISettingsService _settingsService;
        private string _accessToken;

        public ApiService(ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _settingsService = settingsService;
            // The subscriptions start when the service is built, so a sign-in published before
            // that is never seen.
            eventAggregator.GetEvent<UserAuthenticatedEvent>().Subscribe(UserAuthenticated);
            eventAggregator.GetEvent<LogoutEvent>().Subscribe(LoggedOut);
        }

        public Task<ICollection<SiteDto>> GetSitesAsync()
        {
            return SendAsync<ICollection<SiteDto>>(HttpMethod.Get, "api/sites");
        }

        public Task<ICollection<SyncInfo>> Assess(Guid siteId, IEnumerable<Project> projects)
        {
            // Only what the comparison needs is sent, not the measurements.
            var heads = projects.Select(p => new Project
            {
                Id = p.Id,
                Version = p.Version,
                ModifiedDate = p.ModifiedDate,
                ProjectName = p.ProjectName,
                SiteId = p.SiteId
            });

            // The projection is lazy and is enumerated only when Json serializes it.
            return SendAsync<ICollection<SyncInfo>>(HttpMethod.Post, $"api/sites/{siteId}/assess", Json(heads));
        }

        public Task<ICollection<Project>> GetProjectsById(IEnumerable<Guid> toDownload)
        {
            return SendAsync<ICollection<Project>>(HttpMethod.Post, "api/projects/byids", Json(toDownload));
        }

        public Task<ICollection<Group>> GetGroupsById(IEnumerable<Guid> toDownload)
        {
            return SendAsync<ICollection<Group>>(HttpMethod.Post, "api/groups/byids", Json(toDownload));
        }

        /// <summary>
        /// Stores the projects under the site, replacing earlier copies with the same id.
        /// </summary>
        public Task Upload(Guid siteId, IEnumerable<Project> projects)
        {
            return SendAsync(HttpMethod.Post, $"api/sites/{siteId}/projects", Json(projects));
        }

        public async Task<IEnumerable<Models.OfflineAccount>> GetOfflineAccounts(string userId)
        {
            // Escaping keeps an id such as "auth0|…" as one path segment, with the '|' sent as
            // %7C.
            return await SendAsync<List<Models.OfflineAccount>>(HttpMethod.Get, $"api/offlineaccounts/{Uri.EscapeDataString(userId)}").ConfigureAwait(false);
        }

        /// <summary>
        /// The display name of the user with the given id (e.g. "auth0|…").
        /// </summary>
        public async Task<string> GetUserInfo(string userId)
        {
            var user = await SendAsync<User>(HttpMethod.Get, $"api/users/{Uri.EscapeDataString(userId)}").ConfigureAwait(false);
            return user.Name;
        }

        public Task<ICollection<string>> GetDocumentationImageUrlsOnGroup(Guid groupId)
        {
            return SendAsync<ICollection<string>>(HttpMethod.Get, $"api/groups/{groupId}/images");
        }

        /// <summary>
        /// Sends the files as one multipart/form-data request; the streams stay the caller's to
        /// dispose.
        /// </summary>
        public Task UploadImage(Guid groupId, IEnumerable<FileParameter> files)
        {
            var content = new MultipartFormDataContent();
            foreach (var file in files)
            {
                var part = new StreamContent(file.Data);
                // A file with no content type is sent as generic binary.
                part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType ?? "application/octet-stream");
                // Every part shares the field name "files", so the back end receives them as one
                // list.
                content.Add(part, "files", file.FileName);
            }

            return SendAsync(HttpMethod.Post, $"api/groups/{groupId}/images", content);
        }

        private void UserAuthenticated(Models.Identity identity)
        {
            _accessToken = identity.AccessToken;
        }

        private void LoggedOut()
        {
            _accessToken = null;
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string route, HttpContent content = null)
        {
            var body = await SendAsync(method, route, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(body);
        }

        private async Task<string> SendAsync(HttpMethod method, string route, HttpContent content = null)
        {
            var baseUri = new Uri(_settingsService.ApiEndpoint.TrimEnd('/') + "/");
            var request = new HttpRequestMessage(method, new Uri(baseUri, route)) { Content = content };
            if (_accessToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            }

            using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                // The body is read before the status check so that a refusal's text can go into
                // the ApiException.
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // The status code and body are kept on the exception; AuthService, for one,
                    // treats a 403 differently from other failures.
                    throw new ApiException($"The server answered {method} {route} with {(int)response.StatusCode} {response.ReasonPhrase}",
                        (int)response.StatusCode, body);
                }

                return body;
            }
        }

        private static StringContent Json(object value)
        {
            // Bodies are sent as UTF-8 JSON using Newtonsoft's default settings.
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }
    }
}
