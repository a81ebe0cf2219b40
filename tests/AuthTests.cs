/*
 * Drives login, rejection, logout and culture switching through the in-process test client with
 * redirects turned off, so each test reads the Location headers itself. Every test takes a fresh
 * client, so cookies do not carry over between tests.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using Xunit;

namespace ValdeRel.Tests;

[Collection("Uygulama")]
public class AuthTests(Uygulama uygulama)
{
    [Fact]
    public async Task Giris_dogru_kullaniciyi_ReturnUrl_adresine_goturur()
    {
        HttpClient istemci = uygulama.Istemci();
        string form = await Uygulama.Metin(istemci, "/Auth/Index?ReturnUrl=/Home/Index2");
        // The login form has to carry the ReturnUrl from its query string into its ReturnUrl
        // field.
        Assert.Contains("name=\"ReturnUrl\" value=\"/Home/Index2\"", form);

        HttpResponseMessage cevap = await Uygulama.Gonder(istemci, "/Auth/Index",
            ("Username", "ali@valderel.example"), ("Password", "Parola1"), ("ReturnUrl", "/Home/Index2"));

        // A good login answers with a redirect to ReturnUrl and sets the cookie-authentication
        // cookie; the same client can then open the page.
        Assert.Equal("/Home/Index2", cevap.Headers.Location?.OriginalString);
        Assert.Contains(cevap.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Cookies="));
        Assert.Equal(HttpStatusCode.OK, (await istemci.GetAsync("/Home/Index2")).StatusCode);
    }

    /// <summary>
    /// Covers three refusals: a wrong password, a user whose DURUM is 'Pasif', and an empty form.
    /// Each stays on the form with status 200 and shows its message, and the dashboard still
    /// redirects to the login page.
    /// </summary>
    [Theory]
    [InlineData("ali@valderel.example", "yanlis", "Hatalı Kullanıcı Bilgisi Girdiniz!")]
    [InlineData("pasif@valderel.example", "Parola1", "Kullanıcınız Pasif Konumda.")]
    [InlineData("", "", "Hatalı Kullanıcı Bilgisi Girdiniz!")]                     // boş form: DBNull parametreler
    public async Task Giris_reddedilen_kullanici_formda_kalir(string eposta, string parola, string mesaj)
    {
        HttpClient istemci = uygulama.Istemci();
        HttpResponseMessage cevap = await Uygulama.Gonder(istemci, "/Auth/Index", ("Username", eposta), ("Password", parola));

        Assert.Equal(HttpStatusCode.OK, cevap.StatusCode);
        Assert.Contains(mesaj, WebUtility.HtmlDecode(await cevap.Content.ReadAsStringAsync()));
        Assert.StartsWith("/Auth/Index", (await istemci.GetAsync("/Home/Index")).Headers.Location?.PathAndQuery);
    }

    [Fact]
    public async Task Cikistan_sonra_dashboard_giris_formuna_yonlendirir()
    {
        HttpClient istemci = await uygulama.GirisYap();
        Assert.Equal(HttpStatusCode.OK, (await istemci.GetAsync("/Home/Index")).StatusCode);

        HttpResponseMessage cikis = await istemci.GetAsync("/Auth/Logout");

        Assert.StartsWith("/Auth", cikis.Headers.Location?.OriginalString);
        Assert.StartsWith("/Auth/Index", (await istemci.GetAsync("/Home/Index")).Headers.Location?.PathAndQuery);
    }

    [Fact]
    public async Task Dil_secimi_ay_adlarini_degistirir()
    {
        HttpClient istemci = await uygulama.GirisYap();
        // The expected names come from .NET's culture data for the current month, so the test
        // holds in any month.
        string AyAdi(string kultur) => DateTime.Now.ToString("MMMM", new CultureInfo(kultur));
        async Task<string> IlkAy() => JsonDocument.Parse(await istemci.GetStringAsync("/Home/GetSubePerformans")).RootElement.GetProperty("aylar")[0].GetString()!;
        Assert.StartsWith(AyAdi("tr-TR"), await IlkAy());

        // Once the culture endpoint redirects to returnUrl, the same client's month names have to
        // follow en-US.
        HttpResponseMessage cevap = await istemci.GetAsync("/Auth/CultureManagement?culture=en-US&returnUrl=%2FHome%2FGetSubePerformans");

        Assert.Equal("/Home/GetSubePerformans", cevap.Headers.Location?.OriginalString);
        Assert.StartsWith(AyAdi("en-US"), await IlkAy());
    }
}
