// Stand-in for the product's own server (sign-in, billing, object storage, watermark removal,
// smart-mark recognition, templates), which can't be had. Plain: state in memory, data (plans,
// templates, smart marks, sign-in user details) from data.json beside it, every answer computed
// from the requests and that file; pictures are generated or blank placeholders.
// Run: dotnet run --project stubs/server -- 5080. Routes under /test/ stand for what happens
// outside the program (a phone scans the sign-in QR, an order is paid, a code is issued); the
// program never calls them. "newest" in place of a ticket or order means the one made last.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandInServer;

public static class Program
{
    const string Bucket = "pelneza";
    static readonly object gate = new();
    static JsonObject data;
    static readonly Dictionary<string, string> tickets = new();      // ticket -> token once scanned
    static readonly Dictionary<string, JsonObject> users = new();    // token -> user details
    static readonly Dictionary<string, PayOrder> payOrders = new();  // order number -> plan order
    static readonly Dictionary<string, Code> codes = new();          // redemption code -> plan
    static readonly List<Job> jobs = new();                          // finished pictures (order history)
    static readonly Dictionary<string, byte[]> storage = new();      // "bucket/key" -> file
    static string newestTicket, newestOrder;                          // "newest" in the test routes

    record PayOrder(string ProductId, string Token) { public bool Paid; }
    record Code(string ProductId) { public bool Used; }
    record Job(string Token, string ID, string OrderSign, string Time, string ImgUrl, string Key);

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? int.Parse(args[0]) : 5080).WaitForShutdown();
    }

    /// <summary>
    /// Builds, starts and returns the server on 127.0.0.1:port.
    /// </summary>
    public static WebApplication Start(int port)
    {
        data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "data.json"))).AsObject();
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        // Sign-in: a ticket whose QR picture is served; scanned once /test/scan/{ticket} is called.
        app.MapGet("/api/login/qr", (HttpContext c) =>
        {
            var ticket = NewId();
            lock (gate) tickets[newestTicket = ticket] = null;
            return Results.Json(new { Ticket = ticket, URL = Base(c) + "api/login/qr/" + ticket + ".png", ExpireSeconds = 300, ErrCode = 0 });
        });
        app.MapGet("/api/login/qr/{ticket}.png", (string ticket) => Png(Pattern("login:" + ticket, 200)));
        app.MapGet("/api/login/check", (string ticket) =>
        {
            lock (gate)
            {
                if (!tickets.TryGetValue(ticket ?? "", out var token)) return Results.NotFound();
                return Results.Json(new { scanned = token != null, token });
            }
        });
        app.MapPost("/test/scan/{ticket}", (string ticket) =>
        {
            lock (gate)
            {
                if (ticket == "newest") ticket = newestTicket ?? "";
                if (!tickets.TryGetValue(ticket, out var token)) return Results.NotFound();
                if (token == null)
                {
                    tickets[ticket] = token = NewId();
                    users[token] = data["user"].DeepClone().AsObject();
                }
                return Results.Json(new { token });
            }
        });
        app.MapGet("/api/user", (HttpContext c) =>
        {
            lock (gate) return User(c) is { } user ? Data(c, user) : Results.Unauthorized();
        });

        // Plans and orders: an order stays unpaid until /test/pay/{order} is called.
        app.MapGet("/api/plans", (HttpContext c) => Data(c, data["plans"]));
        app.MapPost("/api/orders", (HttpContext c, JsonObject body) =>
        {
            var productId = (string)body["productId"];
            if (Plan(productId) == null) return Results.NotFound();
            var no = NewId();
            lock (gate) payOrders[newestOrder = no] = new PayOrder(productId, Token(c));
            return Results.Json(new { outTradeNo = no });
        });
        app.MapGet("/api/pay/{channel}", (HttpContext c, string channel, string order, int size = 0) =>
        {
            lock (gate) if (!payOrders.ContainsKey(order ?? "")) return Results.NotFound();
            return Results.Json(new { url = $"{Base(c)}api/pay/qr/{channel}/{order}.png?size={size}" });
        });
        app.MapGet("/api/pay/qr/{channel}/{order}.png", (string channel, string order, int size = 0) =>
            Png(Pattern(channel + ":" + order, size > 0 ? Math.Min(size, 1000) : 200)));
        app.MapGet("/api/pay/result", (string order) =>
        {
            lock (gate) return payOrders.TryGetValue(order ?? "", out var o) ? Results.Json(new { paid = o.Paid ? 1 : 0 }) : Results.NotFound();
        });
        app.MapPost("/test/pay/{order}", (string order) =>
        {
            lock (gate)
            {
                if (order == "newest") order = newestOrder ?? "";
                if (!payOrders.TryGetValue(order, out var o)) return Results.NotFound();
                if (!o.Paid && o.Token != null && users.TryGetValue(o.Token, out var user)) Grant(user, o.ProductId);
                o.Paid = true;
                return Results.Ok();
            }
        });

        // Redemption codes: every code is refused unless /test/codes registered it.
        app.MapPost("/test/codes", (JsonObject body) =>
        {
            var code = (string)body["code"];
            var productId = (string)body["productId"];
            if (string.IsNullOrEmpty(code) || Plan(productId) == null) return Results.BadRequest();
            lock (gate) codes[code] = new Code(productId);
            return Results.Ok();
        });
        app.MapGet("/api/redeem/check", (string code) =>
        {
            lock (gate)
            {
                var tip = !codes.TryGetValue(code ?? "", out var k) ? "Invalid code" : k.Used ? "Code already used" : "Exchanges for " + Plan(k.ProductId)["Name"];
                return Results.Json(new { tip });
            }
        });
        app.MapPost("/api/redeem", (HttpContext c, JsonObject body) =>
        {
            lock (gate)
            {
                var user = User(c);
                codes.TryGetValue((string)body["code"] ?? "", out var k);
                var error = user == null ? "Not signed in" : k == null ? "Invalid code" : k.Used ? "Code already used" : "";
                if (error == "")
                {
                    k.Used = true;
                    Grant(user, k.ProductId);
                }
                return Results.Json(new { error });
            }
        });

        app.MapGet("/api/history", (HttpContext c) =>
        {
            lock (gate)
            {
                if (User(c) == null) return Results.Unauthorized();
                var token = Token(c);
                return Results.Json(jobs.Where(j => j.Token == token).Reverse().Select(j => new { j.ID, j.OrderSign, j.Time, j.ImgUrl }).ToList());
            }
        });

        // Templates and smart marks from the data file.
        app.MapGet("/api/templates", (HttpContext c) => Data(c, data["templates"]));
        app.MapGet("/api/smartmarks", (HttpContext c) => Data(c, new JsonObject { ["groups"] = data["smartGroups"].DeepClone(), ["marks"] = data["smartMarks"].DeepClone() }));
        app.MapGet("/img/blank/{w:int}/{h:int}.png", (int w, int h) => Png(Blank(w, h)));

        // Object storage: the upload key's address is where the file is read from.
        app.MapGet("/api/oss/token", (HttpContext c) => Results.Json(new
        {
            endpoint = Base(c) + "oss", bucketName = Bucket, objectName = "uploads/",
            accessKeyId = NewId(), accessKeySecret = NewId(), SecurityToken = NewId()
        }));
        app.MapPost("/api/upload", (HttpContext c, JsonObject body) =>
        {
            var name = NewId() + Path.GetExtension((string)body["name"] ?? "");
            var url = $"{Base(c)}oss/{Bucket}/uploads/{name}";
            // A finished picture (2: with a template, 3: with smart marks) is an order of the user.
            var type = (int?)body["type"] ?? 0;
            if (type == 2 || type == 3)
            {
                var ids = string.Join(",", (body[type == 2 ? "modelMarks" : "smartMarks"]?["Infos"]?.AsArray() ?? new JsonArray()).Select(i => i["ID"] ?? i["MarkId"]));
                lock (gate) jobs.Add(new Job(Token(c), NewId(), (type == 2 ? "Template " : "Smart marks ") + ids, Now(), url, $"{Bucket}/uploads/{name}"));
            }
            return Results.Json(new { url, name });
        });
        app.MapPut("/oss/{bucket}/{**key}", async (HttpContext c, string bucket, string key) =>
        {
            using var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            lock (gate) storage[bucket + "/" + key] = ms.ToArray();
            return Results.Ok();
        });
        app.MapGet("/oss/{bucket}/{**key}", (string bucket, string key) =>
        {
            lock (gate) return storage.TryGetValue(bucket + "/" + key, out var bytes) ? Results.Bytes(bytes, ContentType(bytes)) : Results.NotFound();
        });

        // Removal: each marked rectangle and each red pixel of the logo mask is filled from around it.
        app.MapPost("/api/remove", (HttpContext c, JsonObject body) =>
        {
            var picture = Load((string)body["source"]);
            var logo = string.IsNullOrEmpty((string)body["logo"]) ? null : Load((string)body["logo"]);
            if (picture == null || logo == null && !string.IsNullOrEmpty((string)body["logo"])) return Results.NotFound();
            var rects = (body["marks"]?.AsArray() ?? new JsonArray()).Select(m => new Rectangle((int)m["x"], (int)m["y"], (int)m["w"], (int)m["h"]));
            var no = NewId();
            var key = $"{Bucket}/results/{no}.png";
            var url = Base(c) + "oss/" + key;
            lock (gate)
            {
                storage[key] = Remove(picture, logo, rects);
                jobs.Add(new Job(Token(c), no, "Removal", Now(), url, key));
            }
            return Results.Json(new { orderNo = no, url });
        });

        // Recognition: a face region and a region below it, from the picture's size.
        app.MapPost("/api/recognize", (HttpContext c, JsonObject body) =>
        {
            var url = (string)body["key"];
            var bytes = Load(url);
            if (bytes == null) return Results.NotFound();
            using var image = new Bitmap(new MemoryStream(bytes));
            int w = image.Width, h = image.Height, s = Math.Max(1, Math.Min(w, h) / 3), x = (w - s) / 2, y = h / 5;
            string P(double px, double py) => $"{x + (int)(s * px)}, {y + (int)(s * py)}";
            var face = new
            {
                ID = 1, Default_url = $"{Base(c)}img/blank/{s}/{s}.png", Is_quadrilateral = 0, Pose = "front", LeftPoint = $"{x}, {y}", Roll = 0.0,
                MarkWidth = s, MarkHeight = s, MarkType = "2d", keep_proportion = true,
                Data = new
                {
                    Url = $"{Base(c)}img/blank/{s}/{s}.png", LeftEyePoint = P(0.3, 0.4), RightEyePoint = P(0.7, 0.4), EyeCenterPoint = P(0.5, 0.4),
                    LeftCheek = P(0.2, 0.6), RightCheek = P(0.8, 0.6), CheekCenter = P(0.5, 0.6), Chin = P(0.5, 0.95), BridgeNose = P(0.5, 0.5)
                }
            };
            int by = y + s, bw = Math.Max(1, w / 2), bh = Math.Max(1, Math.Min(s, h - by));
            var bodyRegion = new
            {
                ID = 2, Default_url = $"{Base(c)}img/blank/{bw}/{bh}.png", Is_quadrilateral = 1, Pose = "front", LeftPoint = $"{w / 4}, {Math.Min(by, h - 1)}", Roll = 0.0,
                MarkWidth = bw, MarkHeight = bh, MarkType = "body", keep_proportion = false, Data = (object)null
            };
            return Results.Json(new { url, regions = new object[] { face, bodyRegion } });
        });

        app.Start();
        return app;
    }

    static string NewId() => Guid.NewGuid().ToString("N");
    static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}/";
    static string Token(HttpContext c) => c.Request.Headers["token"].FirstOrDefault();
    static JsonObject User(HttpContext c) => Token(c) is { } t && users.TryGetValue(t, out var u) ? u : null;
    static JsonObject Plan(string productId) => data["plans"].AsArray().FirstOrDefault(p => (string)p["ProductId"] == productId)?.AsObject();

    // Data-file text with "{base}" turned into this server's address.
    static IResult Data(HttpContext c, JsonNode node) => Results.Content(node.ToJsonString().Replace("{base}", Base(c)), "application/json");

    /// <summary>
    /// Gives the user what the plan holds: its count added to the balance, its days added to the end
    /// time, or no end when it is unlimited.
    /// </summary>
    static void Grant(JsonObject user, string productId)
    {
        var plan = Plan(productId);
        var combo = user["Combo"].AsObject();
        user["NewUser"] = false;
        combo["ComboName"] = (string)plan["Name"];
        if (int.TryParse((string)plan["Count"], out var count))
        {
            combo["Balance"] = (int)combo["Balance"] + count;
            combo["ComboCount"] = (int)combo["ComboCount"] + count;
            combo["ShowCount"] = true;
        }
        if (int.TryParse((string)plan["Duration"], out var days))
        {
            var end = DateTime.TryParse((string)combo["EndTime"], out var e) && e > DateTime.Now ? e : DateTime.Now;
            combo["EndTime"] = end.AddDays(days).ToString("yyyy-MM-dd");
            combo["ShowTime"] = true;
        }
        if (!string.IsNullOrEmpty((string)plan["Unlimited"])) combo["ShowForever"] = true;
    }

    /// <summary>
    /// A stored file by its address (…/oss/bucket/key) or by the order number of a finished picture.
    /// </summary>
    static byte[] Load(string source)
    {
        if (string.IsNullOrEmpty(source)) return null;
        lock (gate)
        {
            var key = jobs.FirstOrDefault(j => j.ID == source)?.Key;
            var i = source.IndexOf("/oss/", StringComparison.Ordinal);
            if (key == null && i >= 0) key = Uri.UnescapeDataString(source[(i + 5)..].Split('?')[0]);
            return key != null && storage.TryGetValue(key, out var bytes) ? bytes : null;
        }
    }

    static string ContentType(byte[] b) =>
        b.Length > 3 && b[0] == 0x89 && b[1] == 'P' ? "image/png" : b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8 ? "image/jpeg" : "application/octet-stream";

    static int[] Pixels(Bitmap b, out int w, out int h)
    {
        w = b.Width; h = b.Height;
        using var argb = b.Clone(new Rectangle(0, 0, w, h), PixelFormat.Format32bppArgb);
        var bits = argb.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var px = new int[w * h];
        for (int y = 0; y < h; y++) Marshal.Copy(bits.Scan0 + y * bits.Stride, px, y * w, w);
        argb.UnlockBits(bits);
        return px;
    }

    /// <summary>
    /// Fills the marked pixels from the outside in, each with the mean of its neighbours that are
    /// already known; all other pixels stay as they were. The result is a PNG.
    /// </summary>
    static byte[] Remove(byte[] picture, byte[] logo, IEnumerable<Rectangle> rects)
    {
        using var image = new Bitmap(new MemoryStream(picture));
        var px = Pixels(image, out var w, out var h);
        var marked = new bool[w * h];
        foreach (var r in rects)
            for (int y = Math.Max(0, r.Top); y < Math.Min(h, r.Bottom); y++)
                for (int x = Math.Max(0, r.Left); x < Math.Min(w, r.Right); x++) marked[y * w + x] = true;
        if (logo != null)
        {
            // The mask is read at the picture's size: a red pixel marks the pixel under it.
            using var mask = new Bitmap(new MemoryStream(logo));
            var mp = Pixels(mask, out var mw, out var mh);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = Color.FromArgb(mp[(int)((long)y * mh / h) * mw + (int)((long)x * mw / w)]);
                    if (c.A >= 128 && c.R >= 128 && c.G < 100 && c.B < 100) marked[y * w + x] = true;
                }
        }
        var queued = (bool[])marked.Clone();
        var queue = new Queue<int>();
        IEnumerable<int> Around(int p)
        {
            int x = p % w, y = p / w;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if ((dx != 0 || dy != 0) && x + dx >= 0 && x + dx < w && y + dy >= 0 && y + dy < h) yield return p + dy * w + dx;
        }
        for (int p = 0; p < px.Length; p++)
            if (marked[p] && Around(p).Any(q => !marked[q])) { queue.Enqueue(p); queued[p] = false; }
        while (queue.Count > 0)
        {
            var p = queue.Dequeue();
            int n = 0, a = 0, r = 0, g = 0, b = 0;
            foreach (var q in Around(p))
            {
                if (marked[q]) { if (queued[q]) { queue.Enqueue(q); queued[q] = false; } continue; }
                var c = Color.FromArgb(px[q]);
                n++; a += c.A; r += c.R; g += c.G; b += c.B;
            }
            px[p] = Color.FromArgb(a / n, r / n, g / n, b / n).ToArgb();
            marked[p] = false;
        }
        using var result = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        var bits = result.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        for (int y = 0; y < h; y++) Marshal.Copy(px, y * w, bits.Scan0 + y * bits.Stride, w);
        result.UnlockBits(bits);
        return Encode(result);
    }

    static byte[] Encode(Bitmap b)
    {
        using var ms = new MemoryStream();
        b.Save(ms, ImageFormat.Png);
        return ms.ToArray();
    }

    static IResult Png(Bitmap b)
    {
        using (b) return Results.Bytes(Encode(b), "image/png");
    }

    /// <summary>
    /// A blank grey placeholder picture.
    /// </summary>
    static Bitmap Blank(int w, int h)
    {
        var b = new Bitmap(Math.Clamp(w, 1, 2000), Math.Clamp(h, 1, 2000));
        using var g = Graphics.FromImage(b);
        g.Clear(Color.FromArgb(128, 192, 192, 192));
        return b;
    }

    /// <summary>
    /// A QR-like picture: 25 x 25 black and white cells taken from the text's hash.
    /// </summary>
    static Bitmap Pattern(string text, int size)
    {
        var bits = SHA512.HashData(Encoding.UTF8.GetBytes(text)).Concat(SHA512.HashData(Encoding.UTF8.GetBytes(text + "#"))).ToArray();
        var b = new Bitmap(size, size);
        using var g = Graphics.FromImage(b);
        g.Clear(Color.White);
        float cell = size / 25f;
        for (int i = 0; i < 625; i++)
            if ((bits[i / 8 % bits.Length] >> (i % 8) & 1) == 1) g.FillRectangle(Brushes.Black, i % 25 * cell, i / 25 * cell, cell, cell);
        return b;
    }
}
