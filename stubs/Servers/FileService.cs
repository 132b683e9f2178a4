// Stand-in for the file service (license.files-service.example, storage.files-service.example, files.example): the
// user's cloud files as UserAssetsManager reads them. Under /api/<app>/<collection>/
// (medverse/files; examverse/questions has the same calls): list by e-mail, upload, delete by hash, view by hash.
// The stored files are served, without auth, under /files/<app>_files/<path>; shared_files and scene_files are the
// medverse files seen through the other prefixes the callers use. Everything is kept in <store>/files: one folder per
// upload (file, thumbnail, additional_resources) and index.json with the entries. Sizes are reported in KB.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Servers
{
    public static class FileService
    {
        sealed class Entry
        {
            public int Id { get; set; }
            public int UserId { get; set; }
            public string Email { get; set; }
            public string App { get; set; }
            public string Hash { get; set; }
            public string Name { get; set; }
            public string FileType { get; set; }
            public string File { get; set; }
            public string Thumbnail { get; set; }
            public string Resources { get; set; }
            public long Bytes { get; set; }
            public string Created { get; set; }
        }

        static readonly string[] Parts = { "file", "thumbnail", "additional_resources" };

        public static void Map(WebApplication app, StandInServers s)
        {
            string root = Path.GetFullPath(Path.Combine(s.StoreDir, "files"));
            string indexPath = Path.Combine(root, "index.json");
            Directory.CreateDirectory(root);
            var entries = File.Exists(indexPath) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(indexPath)) : new List<Entry>();
            var gate = new object();

            void Save() => File.WriteAllText(indexPath, JsonSerializer.Serialize(entries));
            long OccupiedKb(string email) => entries.Where(e => e.Email == email).Sum(e => e.Bytes) / 1024;
            Entry Find(string appName, string hash) => entries.FirstOrDefault(e => e.App == appName && e.Hash == hash);
            object Data(Entry e) => new { id = e.Id, unique_hash = e.Hash, name = e.Name, thumbnail = e.Thumbnail, file = e.File, file_type = e.FileType, additional_resources = e.Resources, created_at = e.Created, updated_at = e.Created };
            IResult Refuse(int code, string message) => Results.Json(new { status = 0, message }, statusCode: code);

            // L1: one page of the user's files of this app, with the storage in use.
            app.MapGet("/api/{appName}/{collection}/{email}", (HttpRequest request, string appName, string email) =>
            {
                int perPage = int.TryParse(request.Query["per_page"], out int pp) && pp > 0 ? pp : 15;
                int page = int.TryParse(request.Query["page"], out int p) && p > 0 ? p : 1;
                lock (gate)
                {
                    var mine = entries.Where(e => e.App == appName && e.Email == email).OrderBy(e => e.Id).ToList();
                    int last = Math.Max(1, (mine.Count + perPage - 1) / perPage);
                    var onPage = mine.Skip((page - 1) * perPage).Take(perPage).Select(Data).ToArray();
                    string path = request.Scheme + "://" + request.Host + request.Path.Value.TrimEnd('/');
                    return Results.Json(new
                    {
                        status = 1,
                        message = "success",
                        data = new
                        {
                            current_page = page,
                            data = onPage,
                            first_page_url = path + "?page=1",
                            from = onPage.Length == 0 ? 0 : (page - 1) * perPage + 1,
                            last_page = last,
                            last_page_url = last,
                            next_page_url = page < last ? path + "?page=" + (page + 1) : null,
                            path,
                            per_page = perPage,
                            prev_page_url = page > 1 ? path + "?page=" + (page - 1) : null,
                            to = onPage.Length == 0 ? 0 : (page - 1) * perPage + onPage.Length,
                            total = mine.Count,
                            occupied_size = OccupiedKb(email),
                        },
                    });
                }
            });

            // L2: a multipart upload (file, name, thumbnail, file_type, additional_resources optional). A name is unique
            // per user and file type.
            app.MapPost("/api/{appName}/{collection}/{email}", async (HttpContext context, string appName, string email) =>
            {
                context.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
                context.Features.Set<IFormFeature>(new FormFeature(context.Request, new FormOptions { MultipartBodyLengthLimit = long.MaxValue }));
                var form = await context.Request.ReadFormAsync();
                string name = form["name"], fileType = form["file_type"];
                if (form.Files["file"] == null || form.Files["thumbnail"] == null || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(fileType))
                    return Results.Json(new { status = "error", code = 422, message = "file, name, thumbnail and file_type are required" }, statusCode: 422);
                var blobs = new List<(string part, byte[] bytes)>();
                foreach (string part in Parts)
                {
                    if (form.Files[part] == null)
                        continue;
                    using var ms = new MemoryStream();
                    await form.Files[part].CopyToAsync(ms);
                    blobs.Add((part, ms.ToArray()));
                }
                lock (gate)
                {
                    if (entries.Any(e => e.App == appName && e.Email == email && e.Name == name && e.FileType == fileType))
                        return Results.Json(new { status = "error", code = 409, message = "A file with this name exists" }, statusCode: 409);
                    string hash = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                    string dir = Path.Combine(root, appName + "_files", hash);
                    Directory.CreateDirectory(dir);
                    foreach (var (part, bytes) in blobs)
                        File.WriteAllBytes(Path.Combine(dir, part), bytes);
                    var entry = new Entry
                    {
                        Id = entries.Count == 0 ? 1 : entries.Max(e => e.Id) + 1,
                        UserId = entries.FirstOrDefault(e => e.Email == email)?.UserId ?? (entries.Count == 0 ? 1 : entries.Max(e => e.UserId) + 1),
                        Email = email,
                        App = appName,
                        Hash = hash,
                        Name = name,
                        FileType = fileType,
                        File = hash + "/file",
                        Thumbnail = hash + "/thumbnail",
                        Resources = blobs.Any(b => b.part == "additional_resources") ? hash + "/additional_resources" : null,
                        Bytes = blobs.Sum(b => (long)b.bytes.Length),
                        Created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.000000Z"),
                    };
                    entries.Add(entry);
                    Save();
                    return Results.Json(new
                    {
                        status = "success",
                        code = 200,
                        data = new { id = entry.Id, unique_hash = hash, file_path = entry.File, additional_resources_path = entry.Resources, name, thumbnail = entry.Thumbnail, occupied_size = OccupiedKb(email) },
                    });
                }
            });

            // L3: delete by hash, with the owner's storage in use after it.
            app.MapDelete("/api/{appName}/{collection}/{hash}", (string appName, string hash) =>
            {
                lock (gate)
                {
                    var e = Find(appName, hash);
                    if (e == null)
                        return Refuse(404, "File not found");
                    entries.Remove(e);
                    Save();
                    Directory.Delete(Path.Combine(root, appName + "_files", hash), true);
                    return Results.Json(new { status = 1, message = "File deleted", occupied_size = OccupiedKb(e.Email) });
                }
            });

            // L4: any file by its hash (the share), with its owner's id and size.
            app.MapGet("/api/{appName}/{collection}/{hash}/view", (string appName, string hash) =>
            {
                lock (gate)
                {
                    var e = Find(appName, hash);
                    if (e == null)
                        return Refuse(404, "File not found");
                    return Results.Json(new
                    {
                        status = 1,
                        message = "success",
                        data = new { id = e.Id, user_id = e.UserId, unique_hash = e.Hash, name = e.Name, file = e.File, thumbnail = e.Thumbnail, additional_resources = e.Resources, size = e.Bytes / 1024, file_type = e.FileType, created_at = e.Created, updated_at = e.Created },
                    });
                }
            });

            // The stored files, by the paths the entries give.
            app.MapGet("/files/{folder}/{**path}", (string folder, string path) =>
            {
                if (folder == "shared_files" || folder == "scene_files")
                    folder = "medverse_files";
                string dir = Path.GetFullPath(Path.Combine(root, folder));
                string full = Path.GetFullPath(Path.Combine(dir, path ?? ""));
                return full.StartsWith(dir + Path.DirectorySeparatorChar) && dir.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full)
                    ? Results.File(full, "application/octet-stream")
                    : Results.NotFound();
            });
        }
    }
}
