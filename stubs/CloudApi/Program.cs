// Stands in for the ElneRa cloud back end and its sign-in page: keeps in memory what the program sends and answers the routes ApiService calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ElneRa.Core.Cloud;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;

const string SessionCookie = "cloudapi_session";

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:7183");
}

var app = builder.Build();
var data = new Data();

// Sign-in: the form names the user and the sites they work on (created on first mention);
// submitting it sends the browser to redirect_uri with an identity token and an access token.
app.MapGet("/signin", (HttpContext ctx) =>
{
    var redirect = WebUtility.HtmlEncode(ctx.Request.Query["redirect_uri"].ToString());
    return Results.Content($$"""
        <!DOCTYPE html>
        <html><head><title>Sign in</title></head><body>
        <h1>Sign in to ElneRa cloud</h1>
        <form method="post" action="/signin">
        <input type="hidden" name="redirect_uri" value="{{redirect}}">
        <p><label>E-mail <input name="login" required></label></p>
        <p><label>Name <input name="name"></label></p>
        <p><label>Sites (comma separated) <input name="sites"></label></p>
        <p><button type="submit">Sign in</button> <button type="submit" name="cancel" value="1" formnovalidate>Cancel</button></p>
        </form></body></html>
        """, "text/html");
});

// Any non-empty login signs in as that user with no password asked for or checked, whereas a real
// sign-in page verifies the user's credentials before issuing tokens.
app.MapPost("/signin", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var redirect = form["redirect_uri"].ToString();
    var login = form["login"].ToString().Trim();
    if (!Uri.TryCreate(redirect, UriKind.Absolute, out _))
    {
        return Results.BadRequest("redirect_uri is missing");
    }

    if (!string.IsNullOrEmpty(form["cancel"]))
    {
        return Results.Redirect(QueryHelpers.AddQueryString(redirect, "error", "access_denied"));
    }

    if (login.Length == 0)
    {
        return Results.BadRequest("login is missing");
    }

    var name = form["name"].ToString().Trim();
    var siteNames = form["sites"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    var session = ctx.Request.Cookies[SessionCookie] ?? Data.NewSecret();
    User user;
    string accessToken;
    lock (data)
    {
        user = data.SignIn(login, name.Length > 0 ? name : login, siteNames);
        accessToken = Data.NewSecret();
        data.Tokens[accessToken] = user.Id;
        if (!data.Sessions.TryGetValue(session, out var tokens))
        {
            data.Sessions[session] = tokens = new List<string>();
        }

        tokens.Add(accessToken);
    }

    ctx.Response.Cookies.Append(SessionCookie, session, new CookieOptions { HttpOnly = true });
    return Results.Redirect(QueryHelpers.AddQueryString(redirect, new Dictionary<string, string>
    {
        ["id_token"] = Data.IdentityToken(user),
        ["access_token"] = accessToken,
        ["token_type"] = "Bearer"
    }));
});

app.MapGet("/signin/callback", () => Results.Content("<!DOCTYPE html><html><body><p>Signed in.</p></body></html>", "text/html"));

// Sign-out revokes every token handed out in this browser session.
app.MapGet("/signout", (HttpContext ctx) =>
{
    var session = ctx.Request.Cookies[SessionCookie];
    lock (data)
    {
        if (session != null && data.Sessions.Remove(session, out var tokens))
        {
            tokens.ForEach(t => data.Tokens.Remove(t));
        }
    }

    ctx.Response.Cookies.Delete(SessionCookie);
    return Results.Content("<!DOCTYPE html><html><body><p>Signed out.</p></body></html>", "text/html");
});

// Image addresses handed out by the api work without a token, like shared links.
app.MapGet("/images/{imageId:guid}/{fileName}", (Guid imageId) =>
{
    lock (data)
    {
        return data.Images.TryGetValue(imageId, out var image)
            ? Results.File(image.Data, image.ContentType)
            : Results.NotFound();
    }
});

var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
{
    var header = context.HttpContext.Request.Headers.Authorization.ToString();
    string userId = null;
    lock (data)
    {
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            data.Tokens.TryGetValue(header.Substring(7).Trim(), out userId);
        }
    }

    if (userId == null)
    {
        return Results.Unauthorized();
    }

    context.HttpContext.Items["user"] = userId;
    return await next(context);
});

api.MapGet("/sites", (HttpContext ctx) =>
{
    lock (data)
    {
        return Json(data.SitesOf(UserOf(ctx)).Select(s => new SiteDto
        {
            Id = s.Id,
            Name = s.Name,
            CloudOnly = s.CloudOnly,
            ModifiedDate = s.ModifiedDate,
            UserRelations = s.UserRelations,
            WarningDays = s.WarningDays,
            AlertDays = s.AlertDays
        }).ToList());
    }
});

// Per project: Same when neither side changed since the client last synced it, Local when only
// the client's copy changed (or the site asked about has none), Server when only the server's
// did (or the client has none), Conflict when both did.
api.MapPost("/sites/{siteId:guid}/assess", async (HttpContext ctx, Guid siteId) =>
{
    var sent = await Body<List<Project>>(ctx) ?? new List<Project>();
    lock (data)
    {
        var refused = data.Refuse(siteId, UserOf(ctx));
        if (refused != null)
        {
            return refused;
        }

        var infos = sent.Select(local =>
        {
            var stored = data.Projects.Values.FirstOrDefault(p => p.Id == local.Id && p.SiteId == siteId);
            return new SyncInfo
            {
                ProjectId = local.Id,
                ProjectName = local.ProjectName,
                ModifiedDate = stored?.ModifiedDate ?? local.ModifiedDate,
                State = data.Compare(local, stored)
            };
        }).ToList();
        infos.AddRange(data.Projects.Values
            .Where(p => p.SiteId == siteId && sent.All(s => s.Id != p.Id))
            .Select(p => new SyncInfo { ProjectId = p.Id, ProjectName = p.ProjectName, ModifiedDate = p.ModifiedDate, State = State.Server }));
        return Json(infos);
    }
});

// Stores the projects under the site, stamped with the time they arrived.
api.MapPost("/sites/{siteId:guid}/projects", async (HttpContext ctx, Guid siteId) =>
{
    var sent = await Body<List<Project>>(ctx) ?? new List<Project>();
    var user = UserOf(ctx);
    lock (data)
    {
        var refused = data.Refuse(siteId, user);
        if (refused != null)
        {
            return refused;
        }

        if (sent.Any(p => data.Projects.TryGetValue(p.Id, out var old) && data.Refuse(old.SiteId, user) != null))
        {
            return Results.StatusCode(403);
        }

        var site = data.Sites.Single(s => s.Id == siteId);
        var now = DateTimeOffset.UtcNow;
        foreach (var project in sent)
        {
            project.SiteId = siteId;
            project.SiteName = site.Name;
            project.ModifiedDate = now;
            project.LastSyncedBy = user;
            data.Projects[project.Id] = project;
            if (!data.Uploads.TryGetValue(project.Id, out var uploads))
            {
                data.Uploads[project.Id] = uploads = new List<(DateTimeOffset, int)>();
            }

            uploads.Add((now, project.Version));
        }

        return Results.NoContent();
    }
});

api.MapPost("/projects/byids", async (HttpContext ctx) =>
{
    var ids = await Body<List<Guid>>(ctx) ?? new List<Guid>();
    lock (data)
    {
        var visible = data.ProjectsOf(UserOf(ctx)).ToDictionary(p => p.Id);
        return Json(ids.Where(visible.ContainsKey).Select(id => visible[id]).ToList());
    }
});

api.MapPost("/groups/byids", async (HttpContext ctx) =>
{
    var ids = await Body<List<Guid>>(ctx) ?? new List<Guid>();
    lock (data)
    {
        var groups = data.ProjectsOf(UserOf(ctx)).SelectMany(p => Data.Flatten(p.MainGroups)).ToList();
        return Json(ids.Select(id => groups.FirstOrDefault(g => g.Id == id)).Where(g => g != null).ToList());
    }
});

// The accounts that may work offline on the user's machine: everyone sharing a site with them.
// A user who belongs to no site is refused.
api.MapGet("/offlineaccounts/{userId}", (HttpContext ctx, string userId) =>
{
    if (userId != UserOf(ctx))
    {
        return Results.StatusCode(403);
    }

    lock (data)
    {
        var siteIds = data.SitesOf(userId).Select(s => s.Id).ToList();
        if (siteIds.Count == 0)
        {
            return Results.StatusCode(403);
        }

        var colleagues = data.Sites
            .Where(s => siteIds.Contains(s.Id))
            .SelectMany(s => s.UserRelations.Select(r => r.UserId))
            .Append(userId)
            .Distinct()
            .Select(id => data.Users[id])
            .OrderBy(u => u.Name);
        return Json(colleagues.Select(u => new { u.Name, Login = u.Email }).ToList());
    }
});

api.MapGet("/users/{userId}", (string userId) =>
{
    lock (data)
    {
        return data.Users.TryGetValue(userId, out var user) ? Json(user) : Results.NotFound();
    }
});

api.MapGet("/groups/{groupId:guid}/images", (HttpContext ctx, Guid groupId) =>
{
    lock (data)
    {
        if (data.FindGroup(groupId, UserOf(ctx)) == null)
        {
            return Results.NotFound();
        }

        var imageIds = data.GroupImages.TryGetValue(groupId, out var ids) ? ids : new List<Guid>();
        return Json(imageIds
            .Select(id => $"{ctx.Request.Scheme}://{ctx.Request.Host}/images/{id}/{Uri.EscapeDataString(data.Images[id].FileName)}")
            .ToList());
    }
});

api.MapPost("/groups/{groupId:guid}/images", async (HttpContext ctx, Guid groupId) =>
{
    if (!ctx.Request.HasFormContentType)
    {
        return Results.BadRequest("multipart/form-data expected");
    }

    var form = await ctx.Request.ReadFormAsync();
    var images = new List<Image>();
    foreach (var file in form.Files)
    {
        using var buffer = new MemoryStream();
        await file.CopyToAsync(buffer);
        images.Add(new Image(Path.GetFileName(file.FileName), file.ContentType ?? "application/octet-stream", buffer.ToArray()));
    }

    if (images.Count == 0)
    {
        return Results.BadRequest("no files");
    }

    lock (data)
    {
        if (data.FindGroup(groupId, UserOf(ctx)) == null)
        {
            return Results.NotFound();
        }

        if (!data.GroupImages.TryGetValue(groupId, out var ids))
        {
            data.GroupImages[groupId] = ids = new List<Guid>();
        }

        foreach (var image in images)
        {
            var id = Guid.NewGuid();
            data.Images[id] = image;
            ids.Add(id);
        }
    }

    return Results.NoContent();
});

app.MapDiagnostics();
app.Run();

static string UserOf(HttpContext ctx) => (string)ctx.Items["user"];

static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

static async Task<T> Body<T>(HttpContext ctx)
{
    using var reader = new StreamReader(ctx.Request.Body);
    return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
}

record Image(string FileName, string ContentType, byte[] Data);

/// <summary>
/// Everything the back end keeps; callers lock the instance.
/// </summary>
class Data
{
    public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
    public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
    public readonly Dictionary<string, List<string>> Sessions = new Dictionary<string, List<string>>();
    public readonly List<Site> Sites = new List<Site>();
    public readonly Dictionary<Guid, Project> Projects = new Dictionary<Guid, Project>();
    public readonly Dictionary<Guid, List<(DateTimeOffset At, int Version)>> Uploads = new Dictionary<Guid, List<(DateTimeOffset At, int Version)>>();
    public readonly Dictionary<Guid, List<Guid>> GroupImages = new Dictionary<Guid, List<Guid>>();
    public readonly Dictionary<Guid, Image> Images = new Dictionary<Guid, Image>();

    public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    /// <summary>
    /// The user with this login, created on first sign-in with an id derived from the login, and
    /// added to the named sites.
    /// </summary>
    public User SignIn(string login, string name, IEnumerable<string> siteNames)
    {
        var now = DateTimeOffset.UtcNow;
        var id = "auth0|" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(login.ToLowerInvariant()))).Substring(0, 24).ToLowerInvariant();
        if (!Users.TryGetValue(id, out var user))
        {
            Users[id] = user = new User { Id = id, Email = login, UserName = login, CreatedAt = now };
        }

        user.Name = name;
        user.LastLogin = user.UpdatedAt = now;
        user.LoginsCount++;

        foreach (var siteName in siteNames)
        {
            var site = Sites.FirstOrDefault(s => string.Equals(s.Name, siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                Sites.Add(site = new Site { Id = Guid.NewGuid(), Name = siteName, ModifiedDate = now, UserRelations = new List<SiteUserRelation>() });
            }

            if (site.UserRelations.All(r => r.UserId != id))
            {
                site.UserRelations.Add(new SiteUserRelation { SiteId = site.Id, UserId = id });
            }
        }

        return user;
    }

    /// <summary>
    /// An unsigned JWT ("alg": "none") carrying the user's id and name.
    /// </summary>
    public static string IdentityToken(User user)
    {
        var issued = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var header = JsonConvert.SerializeObject(new { alg = "none", typ = "JWT" });
        var payload = JsonConvert.SerializeObject(new { sub = user.Id, name = user.Name, email = user.Email, iat = issued, exp = issued + 86400 });
        return $"{Base64Url(header)}.{Base64Url(payload)}.";
    }

    public IEnumerable<Site> SitesOf(string userId) => Sites.Where(s => s.UserRelations.Any(r => r.UserId == userId));

    public IEnumerable<Project> ProjectsOf(string userId)
    {
        var siteIds = SitesOf(userId).Select(s => s.Id).ToHashSet();
        return Projects.Values.Where(p => siteIds.Contains(p.SiteId));
    }

    public Group FindGroup(Guid groupId, string userId) =>
        ProjectsOf(userId).SelectMany(p => Flatten(p.MainGroups)).FirstOrDefault(g => g.Id == groupId);

    /// <summary>
    /// 404 for an unknown site, 403 for a site the user is not on, null when the user may use it.
    /// </summary>
    public IResult Refuse(Guid siteId, string userId)
    {
        var site = Sites.FirstOrDefault(s => s.Id == siteId);
        if (site == null)
        {
            return Results.NotFound();
        }

        return site.UserRelations.Any(r => r.UserId == userId) ? null : Results.StatusCode(403);
    }

    /// <summary>
    /// The client stamps its copy's ModifiedDate with the time it last synced (the upload time it
    /// downloaded, or its clock after uploading), so the upload in force then is the copy both
    /// sides started from; the client bumps Version on every change.
    /// </summary>
    public State Compare(Project local, Project stored)
    {
        if (stored == null)
        {
            return State.Local;
        }

        var common = Uploads[stored.Id].LastOrDefault(u => u.At <= local.ModifiedDate);
        var serverChanged = stored.ModifiedDate > local.ModifiedDate;
        var localChanged = local.Version != (common == default ? stored.Version : common.Version);
        if (serverChanged && localChanged)
        {
            return State.Conflict;
        }

        return serverChanged ? State.Server : localChanged ? State.Local : State.Same;
    }

    public static IEnumerable<Group> Flatten(IEnumerable<Group> groups) =>
        (groups ?? Enumerable.Empty<Group>()).SelectMany(g => new[] { g }.Concat(Flatten(g.Children)));

    private static string Base64Url(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
