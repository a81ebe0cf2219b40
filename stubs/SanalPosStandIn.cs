// Stand-in for the bank's virtual POS (3D Secure gateway): a plain HTTP server on loopback.
// It checks the merchant (ClientId) and the signature with its own copy of the store key, and that card number,
// expiry, cvc and amount are given. A good payment is kept pending 3D; it never reports a payment as paid.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace ValdeRel.Stubs;

public sealed class SanalPosStandIn
{
    static readonly Dictionary<string, string> Zorunlu = new()
    {
        { "pan", "Kart numarası" }, { "expiry", "Son kullanma tarihi" }, { "cv2", "CVC" }, { "amount", "Tutar" }
    };

    readonly HttpListener dinleyici = new();
    readonly string clientId, storeKey;
    readonly ConcurrentDictionary<string, Dictionary<string, string>> sonIslem = new();   // üye işyerine göre

    public int Port { get; }

    public SanalPosStandIn(int port, string clientId, string storeKey)
    {
        this.clientId = clientId;
        this.storeKey = storeKey;
        if (port == 0)
        {
            TcpListener bos = new(IPAddress.Loopback, 0);
            bos.Start();
            port = ((IPEndPoint)bos.LocalEndpoint).Port;
            bos.Stop();
        }
        Port = port;
        dinleyici.Prefixes.Add($"http://127.0.0.1:{port}/");
        dinleyici.Start();
        _ = Task.Run(async () =>
        {
            while (true) Cevapla(await dinleyici.GetContextAsync());
        });
    }

    void Cevapla(HttpListenerContext istek)
    {
        var form = HttpUtility.ParseQueryString(new StreamReader(istek.Request.InputStream).ReadToEnd());
        Dictionary<string, string> alanlar = form.AllKeys.Where(k => k != "hash").ToDictionary(k => k!, k => form[k]!);
        Dictionary<string, string> cevap;
        if (alanlar.GetValueOrDefault("clientid") != clientId || form["hash"] != Imza(alanlar))
            cevap = Hata("Üye işyeri doğrulanamadı.");
        else if (istek.Request.Url!.AbsolutePath.EndsWith("/3d"))
            cevap = sonIslem.GetValueOrDefault(clientId) ?? Hata("Bekleyen ödeme yok.");
        else
        {
            string? eksik = Zorunlu.Keys.FirstOrDefault(k => string.IsNullOrWhiteSpace(alanlar.GetValueOrDefault(k)));
            cevap = eksik != null ? Hata($"{Zorunlu[eksik]} girilmedi.") : new()
            {
                { "Response", "3DPending" },
                { "3DSessionId", Guid.NewGuid().ToString("N") },
                { "ServerTransId", Guid.NewGuid().ToString("N") },
                { "3DHtml", $"<html><body><h3>3D Secure</h3><p>Sipariş {HttpUtility.HtmlEncode(alanlar.GetValueOrDefault("oid"))}: {HttpUtility.HtmlEncode(alanlar["amount"])} ({alanlar.GetValueOrDefault("currency")})</p><form method=\"post\" action=\"{HttpUtility.HtmlAttributeEncode(alanlar.GetValueOrDefault("okUrl"))}\"><input name=\"sms\" /><button>Onayla</button></form></body></html>" }
            };
            sonIslem[clientId] = cevap;
        }
        byte[] govde = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(cevap));
        istek.Response.ContentType = "application/json; charset=utf-8";
        istek.Response.OutputStream.Write(govde);
        istek.Response.Close();
    }

    static Dictionary<string, string> Hata(string mesaj) => new() { { "Error", "Error" }, { "ErrorMessage", mesaj } };

    // Alanlar adlarına göre sıralı, "|" ile birleşik, sonunda mağaza anahtarı; SHA-512, Base64
    string Imza(Dictionary<string, string> alanlar)
    {
        string veri = string.Join("|", alanlar.OrderBy(a => a.Key, StringComparer.Ordinal).Select(a => a.Value)) + "|" + storeKey;
        return Convert.ToBase64String(SHA512.HashData(Encoding.UTF8.GetBytes(veri)));
    }
}
