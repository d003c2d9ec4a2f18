/*
 * Tests ApiService and AuthService against a CloudApi server that one CloudApiHost per test class
 * starts as a separate dotnet process. Each test builds a fresh client pair, signs in by posting
 * the server's sign-in form and handing the redirect address with the tokens to
 * AuthService.CompleteSignIn, and then calls the API. All tests of the class share that one server
 * process, so every login, site and project name is made unique with a GUID, and no test depends
 * on what the others created. CloudApiHost learns the server's address from its console output and
 * kills the process tree on disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ElneRa.Core.Cloud;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Prism.Events;
using Xunit;
using Project = ElneRa.Core.Cloud.Project;
using Group = ElneRa.Core.Cloud.Group;
using Bolt = ElneRa.Core.Cloud.Bolt;
using Elongation = ElneRa.Core.Cloud.Elongation;

namespace ElneRa.Tests
{
    /// <summary>
    /// ApiService and AuthService, joined through the event aggregator as in the program, against
    /// the back end's stand-in (stubs/CloudApi).
    /// </summary>
    public class CloudTests : IClassFixture<CloudApiHost>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class, passes it to every test's constructor and
        /// disposes it after the last test.
        /// </summary>
        private readonly CloudApiHost _cloud;

        public CloudTests(CloudApiHost cloud)
        {
            _cloud = cloud;
        }

        [Fact]
        public async Task SitesOfTheSignedInUserAreListed()
        {
            var (api, auth) = Client();
            var north = Unique("North");
            var south = Unique("South");
            // The third argument is a comma-separated list of the sites the new user belongs to.
            await auth.CompleteSignIn(await _cloud.SignIn(Unique("user"), "Ann", $"{north},{south}"));

            var sites = await api.GetSitesAsync();

            // The server's order isn't relied on, so both sides are sorted; "North …" sorts before
            // "South …" whatever GUIDs follow.
            Assert.Equal(new[] { north, south }, sites.Select(s => s.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task UploadedProjectComesBackByIdAndIsAssessedSame()
        {
            var (api, auth) = Client();
            var site = await SignInOnNewSite(api, auth);
            // Only the project is needed here; its group id is discarded.
            var project = NewProject(out _);

            await api.Upload(site.Id, new[] { project });
            // The project is assessed as downloaded, so the comparison covers the whole round trip
            // through the server.
            var downloaded = (await api.GetProjectsById(new[] { project.Id })).Single();
            var assessment = await api.Assess(site.Id, new[] { downloaded });

            // 280.5 is the elongation length that NewProject sets.
            Assert.Equal(280.5, downloaded.MainGroups.Single().Bolts.Single().Elongations.Single().Length);
            Assert.Equal(State.Same, assessment.Single(a => a.ProjectId == project.Id).State);
        }

        [Fact]
        public async Task UploadedImageIsListedForItsGroup()
        {
            var (api, auth) = Client();
            var site = await SignInOnNewSite(api, auth);
            await api.Upload(site.Id, new[] { NewProject(out var groupId) });
            // The bytes are only compared byte for byte after download, so four of them suffice.
            var image = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 };

            await api.UploadImage(groupId, new[] { new FileParameter(new MemoryStream(image), "ImageForUpload1.jpg", "image/jpg") });
            // The image was attached to the group that NewProject created and Upload sent, which
            // is why it is listed for that group id.
            var url = (await api.GetDocumentationImageUrlsOnGroup(groupId)).Single();

            Assert.EndsWith("ImageForUpload1.jpg", url);
            // A new HttpClient carries none of the signed-in client's headers, so the listed URL
            // is expected to serve the bytes without the token.
            using (var http = new HttpClient())
            {
                Assert.Equal(image, await http.GetByteArrayAsync(url));
            }
        }

        [Fact]
        public async Task RequestWithoutTokenIsRefused()
        {
            // No sign-in completes, so the ApiService holds no token.
            var (api, _) = Client();

            var refused = await Assert.ThrowsAsync<ApiException>(() => api.GetSitesAsync());

            Assert.Equal(401, refused.StatusCode);
        }

        [Fact]
        public async Task OfflineAccountsAreThoseSharingTheUsersSites()
        {
            var (_, auth) = Client();
            var site = Unique("Site");
            // The colleague is only registered on the same site; that callback is never completed.
            await _cloud.SignIn(Unique("colleague"), "Colleague " + site, site);

            await auth.CompleteSignIn(await _cloud.SignIn(Unique("user"), "Me " + site, site));

            Assert.Equal("Me " + site, auth.Identity.User.Identity.Name);
            // Both names are expected: the colleague who shares the site and the signed-in user.
            Assert.Equal(new[] { "Colleague " + site, "Me " + site }, auth.OfflineAccounts.Select(a => a.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task SignInOfUserOnNoSiteIsRefused()
        {
            var (_, auth) = Client();
            // An empty sites field registers a user on no site; the form post still succeeds, and
            // CompleteSignIn is where the refusal is expected.
            var callback = await _cloud.SignIn(Unique("user"), "Ann", "");

            var refused = await Assert.ThrowsAsync<ApiException>(() => auth.CompleteSignIn(callback));

            Assert.Equal(403, refused.StatusCode);
        }

        private (ApiService, AuthService) Client()
        {
            // Each pair gets its own EventAggregator, so the services of one test don't receive
            // events from another test's services.
            var events = new EventAggregator();
            var settings = new TestSettings { ApiEndpoint = _cloud.Address };
            var api = new ApiService(settings, events);
            return (api, new AuthService(api, settings, events));
        }

        private async Task<SiteDto> SignInOnNewSite(ApiService api, AuthService auth)
        {
            await auth.CompleteSignIn(await _cloud.SignIn(Unique("user"), "Ann", Unique("Site")));
            // Single holds because the new user belongs to exactly one site.
            return (await api.GetSitesAsync()).Single();
        }

        /// <summary>
        /// The N format gives 32 hex digits without hyphens, such as "Site 0f3c…".
        /// </summary>
        private static string Unique(string name) => $"{name} {Guid.NewGuid():N}";

        private static Project NewProject(out Guid groupId)
        {
            groupId = Guid.NewGuid();
            var boltId = Guid.NewGuid();
            var elongation = new Elongation { Id = Guid.NewGuid(), BoltId = boltId, Length = 280.5, Date = DateTime.UtcNow };
            // The ids are kept consistent: the bolt points at the group through
            // ParentGroupReference, and the elongation points at the bolt through BoltId.
            var bolt = new Bolt { Id = boltId, ParentGroupReference = groupId, Tag = "E004010012345678", BoltSize = "M36", Elongations = new List<Elongation> { elongation } };
            return new Project
            {
                Id = Guid.NewGuid(),
                Version = 3,
                ProjectName = "Tower 7",
                MainGroups = new List<Group> { new Group { Id = groupId, LevelName = "Flange 1", Children = new List<Group>(), Bolts = new List<Bolt> { bolt } } }
            };
        }

    }

    /// <summary>
    /// Runs stubs/CloudApi from its build output on a free port of 127.0.0.1.
    /// </summary>
    public sealed class CloudApiHost : IDisposable
    {
        private readonly Process _process;

        public CloudApiHost()
        {
            // The tests run from tests/ElneRa.Tests/bin/<configuration>/<framework>/.
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\')));
            // Walks up from the test output directory until a folder that contains stubs/CloudApi
            // is found; at the file system root Parent is null and the lookup throws.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "CloudApi")))
            {
                root = root.Parent ?? throw new DirectoryNotFoundException("stubs/CloudApi not found above the tests");
            }

            // For a base directory ending in bin/Debug/net10.0/, trimming the trailing separator
            // and taking the parent's name gives "Debug". This picks the server build with the
            // same configuration as the tests.
            var dll = Path.Combine(root.FullName, "stubs", "CloudApi", "bin", configuration, "net10.0", "CloudApi.dll");
            // When DOTNET_HOST_PATH is set it names the dotnet host to run; otherwise "dotnet" is
            // looked up on the PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            // Port 0 lets the operating system choose a free port, so the real address has to be
            // read back from the server's output.
            start.ArgumentList.Add("http://127.0.0.1:0");
            _process = Process.Start(start);

            // Standard output is read on a worker task so that the constructor can limit its wait.
            // The task returns the text after the marker, or null if output ends first, which
            // happens when the process exits.
            var reading = Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    var at = line.IndexOf("Now listening on: ", StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        return line.Substring(at + "Now listening on: ".Length).Trim();
                    }
                }

                return null;
            });
            // Either a timeout after 30 seconds or an exit without the marker line kills the
            // server and fails the fixture.
            if (!reading.Wait(TimeSpan.FromSeconds(30)) || reading.Result == null)
            {
                Dispose();
                throw new InvalidOperationException($"{dll} did not start");
            }

            Address = reading.Result;
        }

        public string Address { get; }

        /// <summary>
        /// Submits the sign-in form and returns where it redirects: the callback address with the
        /// tokens.
        /// </summary>
        public async Task<Uri> SignIn(string login, string name, string sites)
        {
            // Redirects aren't followed, so the response itself is returned and its Location
            // header is the callback address with the tokens.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var response = await http.PostAsync(Address + "/signin", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["redirect_uri"] = Address + "/signin/callback",
                    ["login"] = login,
                    ["name"] = name,
                    ["sites"] = sites
                }));
                return response.Headers.Location;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Kill(true) also ends any child processes of the server.
                _process.Kill(true);
            }

            _process.Dispose();
        }
    }
}
