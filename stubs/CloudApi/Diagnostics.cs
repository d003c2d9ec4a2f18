// Stands in for the cloud back end's diagnostics upload: keeps each zip the program sends and answers with a receipt naming what it held.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class DiagnosticsEndpoint
{
    private static readonly ConcurrentDictionary<string, byte[]> Received = new ConcurrentDictionary<string, byte[]>();

    /// <summary>
    /// POST /api/diagnostics, multipart: "file" (a zip), "version", "deviceId". Open to anyone, so
    /// a machine that cannot sign in can still report.
    /// </summary>
    public static void MapDiagnostics(this WebApplication app)
    {
        app.MapPost("/api/diagnostics", async (HttpContext ctx) =>
        {
            if (!ctx.Request.HasFormContentType)
            {
                return Results.BadRequest("multipart/form-data expected");
            }

            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files.GetFile("file");
            if (file == null)
            {
                return Results.BadRequest("no file");
            }

            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer);
            string[] names;
            try
            {
                using var zip = new ZipArchive(new MemoryStream(buffer.ToArray()), ZipArchiveMode.Read);
                names = zip.Entries.Select(e => $"{e.FullName} ({e.Length} bytes)").ToArray();
            }
            catch (InvalidDataException)
            {
                return Results.BadRequest("the file is not a zip archive");
            }

            var receipt = Guid.NewGuid().ToString("N").Substring(0, 8);
            Received[receipt] = buffer.ToArray();
            return Results.Text($"Diagnostics received, receipt {receipt}, from {form["deviceId"]} running {form["version"]}: {string.Join(", ", names)}");
        });
    }
}
