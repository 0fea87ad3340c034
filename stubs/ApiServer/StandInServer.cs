// Stands in for Baidu AI (token, translation, OCR, TTS, audio transcription) and the vendor's server (sign-in data, membership, uploads, feedback).
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;

namespace ApiServer;

public sealed class StandInServer : IAsyncDisposable
{
    static readonly JsonSerializerOptions Opts = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    static readonly object BadToken = Err(110, "Access token invalid or no longer valid"), Ok = new { success = true };
    readonly string apiKey, secretKey, salt, dir = Directory.CreateTempSubdirectory("standin-").FullName;
    readonly ConcurrentDictionary<string, DateTime> tokens = new();
    readonly ConcurrentDictionary<string, string> files = new(), users = new();
    readonly ConcurrentDictionary<string, long> packDays = new();
    readonly ConcurrentDictionary<string, AsrTask> asr = new();
    WebApplication app;
    public string BaseUrl { get; private set; }

    sealed class AsrTask { public int Queries; public Task<object> Work; }

    StandInServer(string k, string s, string u) { apiKey = k ?? ""; secretKey = s ?? ""; salt = u ?? ""; }

    public static async Task Main(string[] args)
    {
        string Arg(string n, string d = "") { int i = Array.IndexOf(args, "--" + n); return i >= 0 && i + 1 < args.Length ? args[i + 1] : d; }
        await using var s = await StartAsync(Arg("api-key"), Arg("secret-key"), Arg("upload-salt"), Arg("urls", "http://127.0.0.1:5080"));
        Console.WriteLine("Listening on " + s.BaseUrl);
        await s.app.WaitForShutdownAsync();
    }

    public static async Task<StandInServer> StartAsync(string apiKey, string secretKey, string uploadSalt, string url = "http://127.0.0.1:0")
    {
        if (!new Uri(url).IsLoopback) throw new ArgumentException("loopback only: " + url);
        var s = new StandInServer(apiKey, secretKey, uploadSalt);
        var b = WebApplication.CreateSlimBuilder();
        b.WebHost.UseUrls(url).ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 1L << 30);
        b.Services.Configure<FormOptions>(o => { o.ValueLengthLimit = 1 << 26; o.MultipartBodyLengthLimit = 1L << 30; });
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        s.app = b.Build();
        s.Map();
        await s.app.StartAsync();
        s.BaseUrl = s.app.Urls.First();
        return s;
    }

    public async ValueTask DisposeAsync()
    {
        await app.DisposeAsync();
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    public void SetPackDays(string uid, long days) { if (days > 0) packDays[uid] = days; else packDays.TryRemove(uid, out _); }

    static IResult J(object o) => Results.Json(o, Opts);
    static object Err(int code, string msg) => new { error_code = code, error_msg = msg };
    static long LogId() => Random.Shared.NextInt64(1L << 40, 1L << 50);
    static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    static string Id() => Guid.NewGuid().ToString("N");
    bool TokenOk(string t) => t != null && tokens.TryGetValue(t, out var exp) && exp > DateTime.UtcNow;

    // Query, form and JSON-object body fields, by name (non-string JSON values as raw JSON text).
    static async Task<Func<string, string>> Params(HttpContext c)
    {
        var d = c.Request.Query.ToDictionary(q => q.Key, q => (string)q.Value);
        if (c.Request.HasFormContentType)
            foreach (var f in await c.Request.ReadFormAsync()) d[f.Key] = f.Value;
        else
            try
            {
                foreach (var p in (await JsonSerializer.DeserializeAsync<JsonElement>(c.Request.Body)).EnumerateObject())
                    d[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            }
            catch (Exception e) when (e is JsonException or InvalidOperationException) { }
        return n => d.GetValueOrDefault(n);
    }

    static async Task<(int, string)> Run(string exe, params string[] args)
    {
        try
        {
            using var p = Process.Start(new ProcessStartInfo(exe, args) { RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 });
            var o = p.StandardOutput.ReadToEndAsync();
            await p.StandardError.ReadToEndAsync();
            await p.WaitForExitAsync();
            return (p.ExitCode, await o);
        }
        catch (System.ComponentModel.Win32Exception) { return (-1, ""); }
    }

    void Map()
    {
        string[] getPost = ["GET", "POST"];
        app.MapMethods("/oauth/2.0/token", getPost, async (HttpContext c) =>
        {
            var p = await Params(c);
            if (p("grant_type") != "client_credentials")
                return Results.Json(new { error = "unsupported_grant_type", error_description = "The authorization grant type is not supported" }, statusCode: 400);
            if (apiKey == "" || p("client_id") != apiKey || p("client_secret") != secretKey)
                return Results.Json(new { error = "invalid_client", error_description = apiKey != "" && p("client_id") == apiKey ? "Client authentication failed" : "unknown client id" }, statusCode: 401);
            var t = $"24.{Id()}.2592000.{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}.282335-{Random.Shared.Next(10000000, 99999999)}";
            tokens[t] = DateTime.UtcNow.AddSeconds(2592000);
            return J(new { access_token = t, expires_in = 2592000, scope = "public brain_all_scope audio_tts_post brain_ocr_general_basic brain_mt_texttrans" });
        });

        app.MapPost("/rpc/2.0/mt/texttrans/v1", async (HttpContext c) =>
        {
            var p = await Params(c);
            if (!TokenOk(p("access_token"))) return J(BadToken);
            string q = p("q") ?? "", from = p("from") ?? "", to = p("to") ?? "";
            var lines = q.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim() != "").ToList();
            if (lines.Count == 0 || from == "" || !Regex.IsMatch(to, "^[a-z]{2,3}$")) return J(Err(216100, "invalid param"));
            if (from == "auto") from = Regex.IsMatch(q, @"[\u3400-\u9fff]") ? "zh" : "en";
            return J(new { log_id = LogId(), result = new { from, to, trans_result = lines.Select(l => new { src = l, dst = $"[{to}] {l}" }) } });
        });

        app.MapPost("/rest/2.0/ocr/v1/general_basic", async (HttpContext c) =>
        {
            var p = await Params(c);
            if (!TokenOk(p("access_token"))) return J(BadToken);
            var path = Path.Combine(dir, Id());
            try
            {
                await File.WriteAllBytesAsync(path, Convert.FromBase64String(p("image") ?? ""));
                var (rc, text) = new FileInfo(path).Length == 0 ? (1, "") : await Run("tesseract", path, "stdout", "-l", p("language_type") == "ENG" ? "eng" : "chi_sim+eng");
                if (rc != 0) return J(Err(216201, "image format error"));
                var words = text.Split('\n').Select(l => l.Trim()).Where(l => l != "").Select(l => new { words = l }).ToList();
                return J(new { log_id = LogId(), words_result_num = words.Count, words_result = words });
            }
            catch (FormatException) { return J(Err(216201, "image format error")); }
            finally { File.Delete(path); }
        });

        app.MapMethods("/text2audio", getPost, async (HttpContext c) =>
        {
            var p = await Params(c);
            IResult Fail(int no, int sub, string msg) => J(new { err_no = no, err_msg = msg, err_subcode = sub, tts_logid = LogId() });
            if (!TokenOk(p("tok"))) return Fail(502, 4, "access token invalid or no longer valid");
            var tex = System.Net.WebUtility.UrlDecode(p("tex") ?? ""); // tex comes URL-encoded twice; the form gave one decoding
            if (tex.Trim() == "") return Fail(501, 1, "tex is empty");
            if (tex.Sum(ch => ch < 128 ? 1 : 2) >= 1024) return Fail(501, 2, "tex too long, must be under 1024 GBK bytes");
            int N(string n) => p(n) == null ? 5 : int.TryParse(p(n), out var v) ? v : -1;
            int spd = N("spd"), pit = N("pit"), vol = N("vol"), per = p("per") == null ? 0 : N("per"), aue = p("aue") == null ? 3 : N("aue");
            if (p("ctp") != "1" || p("lan") != "zh" || string.IsNullOrEmpty(p("cuid")) || new[] { spd, pit, vol }.Any(v => v is < 0 or > 15)
                || per is not (0 or 1 or 3 or 4) || aue is not (3 or 6))
                return Fail(501, 3, "param invalid");
            var f = Path.Combine(dir, Id());
            try
            {
                await File.WriteAllTextAsync(f + ".txt", tex);
                var voice = "cmn+" + per switch { 0 => "f2", 1 => "m3", 3 => "m1", _ => "f4" };
                var (rc, _) = await Run("espeak-ng", "-v", voice, "-s", $"{80 + spd * 19}", "-a", $"{vol * 40 / 3}",
                    "-p", $"{Math.Min(99, pit * 8 + (per == 4 ? 30 : 10))}", "-w", f + ".wav", "-f", f + ".txt");
                if (rc == 0 && aue == 3) (rc, _) = await Run("lame", "--quiet", f + ".wav", f + ".mp3");
                if (rc != 0) return Fail(503, 5, "synthesis backend error");
                return Results.File(await File.ReadAllBytesAsync(f + (aue == 3 ? ".mp3" : ".wav")), aue == 3 ? "audio/mp3" : "audio/wav");
            }
            finally { foreach (var e in new[] { ".txt", ".wav", ".mp3" }) File.Delete(f + e); }
        });

        app.MapPost("/rpc/2.0/aasr/v1/create", async (HttpContext c) =>
        {
            var p = await Params(c);
            if (!TokenOk(p("access_token"))) return J(BadToken);
            string url = p("speech_url"), fmt = p("format");
            if (string.IsNullOrEmpty(url) || fmt == null) return J(Err(336003, "missing param"));
            if (fmt is not ("wav" or "mp3" or "pcm" or "m4a" or "amr") || p("rate") != "16000") return J(Err(336001, "invalid param"));
            var id = Guid.NewGuid().ToString();
            asr[id] = new AsrTask { Work = Task.Run(() => Transcribe(url, fmt)) };
            return J(new { log_id = LogId(), task_status = "Created", task_id = id });
        });

        app.MapPost("/rpc/2.0/aasr/v1/query", async (HttpContext c) =>
        {
            var p = await Params(c);
            if (!TokenOk(p("access_token"))) return J(BadToken);
            string[] ids = null;
            try { ids = JsonSerializer.Deserialize<string[]>(p("task_ids") ?? ""); } catch (JsonException) { }
            if (ids == null) return J(Err(336003, "missing param"));
            List<object> info = [];
            List<string> errs = [];
            foreach (var id in ids)
                if (!asr.TryGetValue(id, out var t)) errs.Add(id);
                else if (Interlocked.Increment(ref t.Queries) == 1 || !t.Work.IsCompleted) info.Add(new { task_id = id, task_status = "Running" });
                else info.Add(new { task_id = id, task_status = t.Work.Result is string ? "Failure" : "Success",
                    task_result = t.Work.Result is string sn ? new { err_no = 3301, err_msg = "speech quality error.", sn } : t.Work.Result });
            return J(new { log_id = LogId(), tasks_info = info, error_info = errs });
        });

        app.MapPost("/api/files/Upload", async (HttpContext c) =>
        {
            var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            var file = f?.Files["F"];
            if (file == null) return J(new { S = 0, Fn = "", Msg = "没有文件" });
            if (salt != "" && f["s"] != Md5(Path.GetFileName(file.FileName).ToLowerInvariant() + salt)) return J(new { S = 0, Fn = "", Msg = "签名错误" });
            var name = Id() + Path.GetExtension(file.FileName);
            await using (var fs = File.Create(Path.Combine(dir, name))) await file.CopyToAsync(fs);
            files[name] = Path.Combine(dir, name);
            return J(new { S = 1, Fn = $"http://{c.Request.Host}/files/{name}", Msg = "" });
        });

        app.MapGet("/files/{name}", (string name) => files.TryGetValue(name, out var path) ? Results.File(path, "application/octet-stream") : Results.NotFound());
        app.MapGet("/photo.png", () => Results.File(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg=="), "image/png"));

        app.MapMethods("/index.php", getPost, async (HttpContext c) =>
        {
            var p = await Params(c);
            string photo = $"http://{c.Request.Host}/photo.png", uid = p("user_id") ?? "", t = p("app_token") ?? "", h = Md5(t);
            object No(string msg) => new { success = false, msg };
            switch ($"{p("class")}.{p("type")}".ToLowerInvariant())
            {
                case "lenovomm.login":
                    if (t == "") return J(No("app_token is empty"));
                    users["u" + h[..10]] = "用户" + h[10..14];
                    return J(new { success = true, result = new { uid = "u" + h[..10], open_id = Md5("open:" + t)[..16], nickname = "用户" + h[10..14] } });
                case "wechat.getuserinfo":
                    if (!users.TryGetValue(uid, out var nick)) return J(No("unknown user"));
                    var days = packDays.GetValueOrDefault(uid);
                    return J(new { success = true, result = new { is_package = days > 0, pack_day = days, photo, username = nick } });
                case "system.feedback":
                    if (string.IsNullOrWhiteSpace(p("content"))) return J(No("content is empty"));
                    Console.WriteLine($"[feedback] user={p("user_id")} key={p("key")} version={p("version")}: {p("content")}");
                    return J(Ok);
            }
            return J(No("unknown"));
        });
    }

    // Fetches the audio; returns the task_result, or an error serial (string) when it is unreadable or empty.
    async Task<object> Transcribe(string url, string fmt)
    {
        double sec = 0;
        try
        {
            var u = new Uri(url);
            var a = u.AbsolutePath.StartsWith("/files/") && files.TryGetValue(u.AbsolutePath[7..], out var path) ? await File.ReadAllBytesAsync(path) : await Http.GetByteArrayAsync(u);
            if (fmt == "pcm") sec = a.Length / 32000.0;
            else if (fmt == "wav") sec = WavSeconds(a);
            else if (fmt == "m4a") sec = M4aSeconds(a);
            else if (a.Length > 0)
            {
                var tmp = Path.Combine(dir, Id() + "." + fmt);
                await File.WriteAllBytesAsync(tmp, a);
                var (rc, o) = await Run("soxi", "-D", tmp);
                File.Delete(tmp);
                if (rc == 0) double.TryParse(o, CultureInfo.InvariantCulture, out sec);
            }
        }
        catch (Exception) { }
        if (sec is not (> 0 and < 1e7)) return Id()[..16];
        return new { result = new[] { $"音频时长 {sec.ToString("0.0", CultureInfo.InvariantCulture)} 秒" }, audio_duration = (long)Math.Round(sec * 1000), corpus_no = Random.Shared.NextInt64(1L << 60, long.MaxValue).ToString() };
    }

    // Duration from an MP4/M4A movie header (mvhd): duration / timescale; 0 if there is none.
    static double M4aSeconds(byte[] a)
    {
        int i = a.AsSpan().IndexOf("mvhd"u8) + 4;
        if (i < 4 || i + 32 > a.Length) return 0;
        var v = a.AsSpan(i + 12);
        return a[i] == 1 ? (double)BinaryPrimitives.ReadUInt64BigEndian(v[12..]) / BinaryPrimitives.ReadUInt32BigEndian(v[8..])
            : (double)BinaryPrimitives.ReadUInt32BigEndian(v[4..]) / BinaryPrimitives.ReadUInt32BigEndian(v);
    }

    // Duration of a RIFF/WAVE file: data bytes / byte rate; 0 if it isn't one.
    static double WavSeconds(byte[] a)
    {
        if (a.Length < 12 || Encoding.ASCII.GetString(a, 0, 4) != "RIFF" || Encoding.ASCII.GetString(a, 8, 4) != "WAVE") return 0;
        long rate = 0;
        for (long i = 12; i + 8 <= a.Length;)
        {
            var id = Encoding.ASCII.GetString(a, (int)i, 4);
            long size = BitConverter.ToUInt32(a, (int)i + 4);
            if (id == "fmt " && i + 20 <= a.Length) rate = BitConverter.ToUInt32(a, (int)i + 16);
            if (id == "data") return rate > 0 ? Math.Min(size, a.Length - i - 8) / (double)rate : 0;
            i += 8 + size + (size & 1);
        }
        return 0;
    }
}
