// Stand-in for the exam service (exam-api.example) and its file host (assets.exam-api.example). The assessments and their
// questions come from data/exam/exam.json (with the right answers, which are never sent), their files from
// data/exam/files/; what each user did (first entry, answers, submission, score) is kept in <store>/exam/<email>.json.
// Lists, status, remaining time, refusals and scores are computed from these.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class ExamService
    {
        const string FilesUrl = "https://assets.exam-api.example/files/examverse_files/";
        static readonly object s_Lock = new object();

        public static void Map(WebApplication app, StandInServers s)
        {
            string dir = Path.Combine(s.DataDir, "exam");
            JsonObject Data() => JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "exam.json"))).AsObject();
            JsonObject Find(string id) => Data()["assessments"].AsArray().Select(a => a.AsObject()).FirstOrDefault(a => a["assessment_id"].ToString() == id);
            string UserFile(string email) => Path.Combine(s.StoreDir, "exam", string.Concat(email.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".json");
            JsonObject Load(string email) => File.Exists(UserFile(email)) ? JsonNode.Parse(File.ReadAllText(UserFile(email))).AsObject() : new JsonObject();
            void Save(string email, JsonObject user)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(UserFile(email)));
                File.WriteAllText(UserFile(email), user.ToJsonString());
            }
            JsonObject Record(JsonObject user, string id) => user[id] as JsonObject ?? (JsonObject)(user[id] = new JsonObject { ["answers"] = new JsonObject() });
            IResult Refuse(int code, string message) => Results.Json(new { status = 0, message }, statusCode: code);

            // The quizzes a user sees (admins: all, others: the published ones), one page of them.
            IResult List(string email, HttpRequest request, bool admin)
            {
                JsonObject data = Data();
                string zone = (string)data["app_timezone"];
                JsonObject user = Load(email);
                List<JsonObject> quizzes = data["assessments"].AsArray().Select(a => a.AsObject())
                    .Where(a => admin || (bool?)a["published"] != false)
                    .Select(a => new JsonObject
                    {
                        ["assessment_id"] = (int)a["assessment_id"],
                        ["title"] = (string)a["title"],
                        ["is_practice"] = (int)a["is_practice"],
                        ["status"] = Closed(a, user[a["assessment_id"].ToString()] as JsonObject) ? 4 : 1,
                        ["local_time_formatted"] = (Start(a) + TimeSpan.Parse(zone, CultureInfo.InvariantCulture)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        ["app_timezone"] = zone,
                        ["running_time_seconds"] = a["running_time_seconds"].ToString(),
                    }).ToList();
                int perPage = int.TryParse(request.Query["per_page"], out int pp) && pp > 0 ? pp : 15;
                int page = int.TryParse(request.Query["page"], out int pg) && pg > 0 ? pg : 1;
                int lastPage = Math.Max(1, (quizzes.Count + perPage - 1) / perPage);
                List<JsonObject> items = quizzes.Skip((page - 1) * perPage).Take(perPage).ToList();
                string path = "https://exam-api.example" + request.Path;
                return Results.Json(new
                {
                    status = 1,
                    message = "",
                    data = new
                    {
                        current_page = page,
                        data = items,
                        first_page_url = path + "?page=1",
                        from = items.Count == 0 ? 0 : (page - 1) * perPage + 1,
                        last_page = lastPage,
                        next_page_url = page < lastPage ? path + "?page=" + (page + 1) : null,
                        path,
                        per_page = perPage,
                        prev_page_url = page > 1 ? path + "?page=" + (page - 1) : null,
                        to = (page - 1) * perPage + items.Count,
                        total = quizzes.Count,
                    }
                });
            }
            app.MapGet("/api/examverse/quizzes/{email}/app", (string email, HttpRequest request) => List(email, request, false));
            app.MapGet("/api/examverse/admin/quizzes/{email}", (string email, HttpRequest request) => List(email, request, true));

            // The questions as the app reads them: no right answers; file names become the file host's URLs.
            app.MapGet("/api/examverse/quizzes/{email}/fetch/{id}", (string email, string id) =>
            {
                JsonObject a = Find(id);
                if (a == null)
                    return Refuse(404, "Assessment not found.");
                var questions = new JsonArray();
                foreach (JsonObject q in a["questions"].AsArray())
                {
                    var r = new JsonObject();
                    foreach (var kv in q.Where(kv => kv.Key != "answers" && kv.Key != "scene"))
                        r[kv.Key] = kv.Value?.DeepClone();
                    if (q["stimulus"] != null)
                        r["stimulus_url"] = FilesUrl + (string)q["stimulus"];
                    if (q["scene"] != null)
                        r["app_assessment_item"] = new JsonObject { ["id"] = (int)q["id"], ["name"] = (string)q["question_title"], ["file_data"] = (string)q["scene"] };
                    r["answers"] = new JsonArray((q["answers"]?.AsArray() ?? new JsonArray()).Select(o => (JsonNode)new JsonObject
                    {
                        ["id"] = (int)o["id"],
                        ["assessment_item_id"] = (int)q["id"],
                        ["answer"] = (string)o["answer"],
                        ["question_type"] = (string)q["question_type"],
                    }).ToArray());
                    questions.Add(r);
                }
                return Results.Json(new { status = 1, message = "", data = new { data = questions } });
            });

            // Entering starts the user's clock on the first entry; practice quizzes are always open and untimed.
            app.MapPost("/api/examverse/quizzes/{email}/assessment/{id}/enter", (string email, string id) =>
            {
                lock (s_Lock)
                {
                    JsonObject a = Find(id);
                    if (a == null)
                        return Refuse(404, "Assessment not found.");
                    JsonObject user = Load(email);
                    JsonObject record = Record(user, id);
                    int running = (int)a["running_time_seconds"];
                    double remaining = running;
                    if ((int)a["is_practice"] == 0)
                    {
                        if (record["submitted"] != null)
                            return Refuse(403, "This assessment has already been submitted.");
                        if (DateTime.UtcNow < Start(a))
                            return Refuse(403, "This assessment has not started yet.");
                        record["entered"] ??= DateTime.UtcNow.ToString("o");
                        remaining = running - (DateTime.UtcNow - DateTime.Parse((string)record["entered"], null, DateTimeStyles.RoundtripKind)).TotalSeconds;
                        if (remaining <= 0)
                            return Refuse(403, "The time for this assessment is over.");
                    }
                    else
                    {
                        record["answers"] = new JsonObject();
                    }
                    Save(email, user);
                    return Results.Json(new { status = 1, message = "", data = new { status = "success", message = "", remaining_time = ((int)remaining).ToString(CultureInfo.InvariantCulture) } });
                }
            });

            // An answer is the posted form fields (answer, answer[i]); a new post of the same question replaces it.
            app.MapPost("/api/examverse/quizzes/{email}/{id}/question/{qid}/answer", async (string email, string id, string qid, HttpRequest request) =>
            {
                IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
                lock (s_Lock)
                {
                    JsonObject a = Find(id);
                    if (a == null || a["questions"].AsArray().All(q => q["id"].ToString() != qid))
                        return Refuse(404, "Question not found.");
                    JsonObject user = Load(email);
                    JsonObject record = Record(user, id);
                    if ((int)a["is_practice"] == 0 && (record["entered"] == null || record["submitted"] != null))
                        return Refuse(403, record["submitted"] != null ? "This assessment has already been submitted." : "This assessment has not been entered.");
                    var answer = new JsonObject();
                    foreach (var field in form.Where(f => f.Key.StartsWith("answer")))
                        answer[field.Key] = field.Value.ToString();
                    record["answers"][qid] = answer;
                    Save(email, user);
                    return Results.Json(new { status = 1, message = "Answer saved." });
                }
            });

            // Submitting closes an assessment for the user and scores the saved answers.
            app.MapPost("/api/examverse/quizzes/{email}/assessment/{id}/submit", (string email, string id) =>
            {
                lock (s_Lock)
                {
                    JsonObject a = Find(id);
                    if (a == null)
                        return Refuse(404, "Assessment not found.");
                    JsonObject user = Load(email);
                    JsonObject record = Record(user, id);
                    if ((int)a["is_practice"] == 0 && record["submitted"] != null)
                        return Refuse(403, "This assessment has already been submitted.");
                    int score = 0, total = 0;
                    foreach (JsonObject q in a["questions"].AsArray())
                    {
                        int points = (int?)q["points_award"] ?? 1;
                        total += points;
                        if (Right(q, record["answers"][q["id"].ToString()] as JsonObject, dir))
                            score += points;
                    }
                    record["submitted"] = DateTime.UtcNow.ToString("o");
                    record["score"] = score;
                    Save(email, user);
                    return Results.Json(new { status = 1, message = "Submitted.", data = new { score, total } });
                }
            });

            // The file host: question scenes and stimuli.
            app.MapGet("/files/examverse_files/{**path}", (string path) =>
            {
                string root = Path.GetFullPath(Path.Combine(dir, "files"));
                string file = Path.GetFullPath(Path.Combine(root, path ?? ""));
                return file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
            });
        }

        static DateTime Start(JsonObject a) => DateTime.Parse((string)a["start"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        // Start disabled: an assessment the user has submitted, or whose time has run out since the first entry.
        static bool Closed(JsonObject a, JsonObject record)
        {
            if ((int)a["is_practice"] != 0 || record == null)
                return false;
            return record["submitted"] != null || (record["entered"] != null
                && (DateTime.UtcNow - DateTime.Parse((string)record["entered"], null, DateTimeStyles.RoundtripKind)).TotalSeconds >= (int)a["running_time_seconds"]);
        }

        // MCQ/EMQ: exactly the right options chosen. T/F: every statement judged as it is (1 true, 0 false).
        // Anatomy 3D: the chosen part is one of the possible answers kept in the question's scene file.
        static bool Right(JsonObject q, JsonObject answer, string dir)
        {
            if (answer == null)
                return false;
            JsonArray options = q["answers"]?.AsArray() ?? new JsonArray();
            switch ((string)q["question_type"])
            {
                case "True/False (T/F)":
                    return options.All(o => (string)answer["answer[" + o["id"] + "]"] == ((bool?)o["correct"] == true ? "1" : "0"));
                case "Anatomy 3D":
                    XDocument scene = XDocument.Load(Path.Combine(dir, "files", (string)q["scene"]));
                    return scene.Root.Elements("_PossibleAnswers").Any(e => e.Value == (string)answer["answer"]);
                default:
                    var chosen = answer.Select(kv => kv.Value.ToString()).ToHashSet();
                    var right = options.Where(o => (bool?)o["correct"] == true).Select(o => o["id"].ToString()).ToHashSet();
                    return chosen.Count > 0 && chosen.SetEquals(right);
            }
        }
    }
}
