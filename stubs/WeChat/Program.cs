// Stands in for WeChat's HTTP API (api.weixin.qq.com), a sign-in and messaging service: a plain server
// on 127.0.0.1:<port from the first argument> answering the endpoints the BLL calls, computed from each
// request. Tokens it issues are kept in memory with their expiry.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using QRCoder;

// Accepts any non-empty appid and secret, unlike WeChat, which checks the secret. Tokens it issues
// live only in this process's memory until ExpiresIn seconds pass.
const int ExpiresIn = 7200;
var tokens = new Dictionary<string, DateTime>();
int msgId = 0;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
listener.Start();
Console.WriteLine($"WeChat stand-in listening on http://127.0.0.1:{args[0]}/");

while (true)
{
    var ctx = await listener.GetContextAsync();
    try { Handle(ctx); }
    catch (Exception ex) { Write(ctx, new { errcode = -1, errmsg = ex.Message }); }
}

void Handle(HttpListenerContext ctx)
{
    var q = ctx.Request.QueryString;
    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
    switch (ctx.Request.Url.AbsolutePath)
    {
        case "/cgi-bin/token":
            if (q["grant_type"] != "client_credential" || Empty(q["appid"]) || Empty(q["secret"]))
                Write(ctx, new { errcode = 40013, errmsg = "invalid appid" });
            else
                Write(ctx, new { access_token = Issue("token", q["appid"], q["secret"]), expires_in = ExpiresIn });
            break;
        case "/sns/jscode2session":
            if (Empty(q["appid"]) || Empty(q["secret"]) || Empty(q["js_code"]))
                Write(ctx, new { errcode = 40029, errmsg = "invalid code" });
            else
                Write(ctx, new { openid = OpenId(q["appid"], q["js_code"]), session_key = Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(q["appid"] + ":" + q["js_code"]))) });
            break;
        case "/sns/oauth2/access_token":
            if (Empty(q["appid"]) || Empty(q["secret"]) || Empty(q["code"]) || q["grant_type"] != "authorization_code")
                Write(ctx, new { errcode = 40029, errmsg = "invalid code" });
            else
                Write(ctx, new { access_token = Issue("oauth", q["appid"], q["code"]), expires_in = ExpiresIn, refresh_token = Hash("refresh:" + q["appid"] + ":" + q["code"]), openid = OpenId(q["appid"], q["code"]), scope = "snsapi_base" });
            break;
        case "/cgi-bin/ticket/getticket":
            if (CheckToken(ctx, q["access_token"]))
                Write(ctx, new { errcode = 0, errmsg = "ok", ticket = Hash("ticket:" + q["access_token"] + ":" + q["type"]), expires_in = ExpiresIn });
            break;
        case "/cgi-bin/message/template/send":
        case "/cgi-bin/message/subscribe/send":
            if (CheckToken(ctx, q["access_token"]))
            {
                var msg = JsonNode.Parse(body);
                if (Empty((string)msg?["touser"]) || Empty((string)msg["template_id"]))
                    Write(ctx, new { errcode = 40003, errmsg = "invalid openid or template_id" });
                else
                    Write(ctx, new { errcode = 0, errmsg = "ok", msgid = Interlocked.Increment(ref msgId) });
            }
            break;
        case "/cgi-bin/media/get":
            if (!CheckToken(ctx, q["access_token"])) break;
            if (Empty(q["media_id"]))
                Write(ctx, new { errcode = 40007, errmsg = "invalid media_id" });
            else
            {
                string name = new string(q["media_id"].Where(char.IsAsciiLetterOrDigit).ToArray()) + ".png";
                ctx.Response.Headers["Content-disposition"] = $"attachment; filename=\"{name}\"";
                // Sends a QR code of the media_id instead of the stored media that WeChat would
                // return.
                WritePng(ctx, q["media_id"], 4);
            }
            break;
        case "/wxa/getwxacode":
            if (!CheckToken(ctx, q["access_token"])) break;
            var req = JsonNode.Parse(body);
            if (Empty((string)req?["path"]))
                Write(ctx, new { errcode = 41030, errmsg = "invalid page" });
            else
                WritePng(ctx, (string)req["path"], Math.Max(1, ((int?)req["width"] ?? 430) / 33));
            break;
        default:
            ctx.Response.StatusCode = 404;
            Write(ctx, new { errcode = 404, errmsg = "no such api" });
            break;
    }
}

bool Empty(string s) => string.IsNullOrEmpty(s);

string Hash(string s) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s)));

string OpenId(string appid, string code) =>
    "o" + Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(appid + ":" + code))).Replace('+', '-').Replace('/', '_')[..27];

string Issue(string kind, string appid, string secret)
{
    string token = Hash(kind + ":" + appid + ":" + secret + ":" + DateTime.UtcNow.Ticks);
    lock (tokens) tokens[token] = DateTime.UtcNow.AddSeconds(ExpiresIn);
    return token;
}

bool CheckToken(HttpListenerContext ctx, string token)
{
    DateTime expiry;
    bool ok;
    lock (tokens) ok = !Empty(token) && tokens.TryGetValue(token, out expiry) && expiry > DateTime.UtcNow;
    if (!ok) Write(ctx, new { errcode = 40001, errmsg = "invalid credential, access_token is invalid or not latest" });
    return ok;
}

void Write(HttpListenerContext ctx, object answer)
{
    byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(answer);
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}

void WritePng(HttpListenerContext ctx, string text, int pixelsPerModule)
{
    using var generator = new QRCodeGenerator();
    using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
    byte[] png = new PngByteQRCode(data).GetGraphic(pixelsPerModule);
    ctx.Response.ContentType = "image/png";
    ctx.Response.OutputStream.Write(png);
    ctx.Response.Close();
}
