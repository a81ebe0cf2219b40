/*
 * Shared fixture for the "Uygulama" test collection: one in-process app whose SQL connection goes
 * to a SqlServerStandIn on a fresh temporary database, and whose virtual-POS URLs point at a
 * SanalPosStandIn, both on free loopback ports. The constructor seeds every row the tests count.
 * The rows are dated through Gun as offsets from Bugun, so the data stays relative to the day of
 * the run. Tests get their clients through Istemci or GirisYap, which leave redirects for the test
 * to read.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using ValdeRel.Database;
using ValdeRel.Stubs;
using Xunit;

namespace ValdeRel.Tests;

// The program with its stand-ins on free loopback ports, and the rows that the tests read
public sealed class Uygulama : WebApplicationFactory<Program>
{
    /// <summary>
    /// Taken once, so Gun gives the same offsets both for the seed and for the tests' expected
    /// dates.
    /// </summary>
    public static readonly DateTime Bugun = DateTime.Today;
    /// <summary>
    /// Port 0 makes SanalPosStandIn pick a free loopback port; the client id and store key given
    /// here are what it checks signatures against.
    /// </summary>
    readonly SanalPosStandIn pos = new(0, "190100000", "TEST1234");

    public Uygulama()
    {
        // A new file name for each fixture keeps runs apart; schema.sql has to sit next to the
        // test binaries.
        SqlServerStandIn sql = new(0, Path.Combine(Path.GetTempPath(), $"valderel-{Guid.NewGuid():N}.db"), Path.Combine(AppContext.BaseDirectory, "schema.sql"));
        // Set before the seed insert below runs through DbManager.
        Environment.SetEnvironmentVariable("VALDEREL_DB", $"Server=127.0.0.1,{sql.Port};User Id=sa;Password=x;Database=valderel;Encrypt=False");
        // Seed used by the tests: 34AA4 is deleted, 34AA5 has 'Uzatma' as its BIT_TARIHI, 34AA6
        // starts tomorrow with no start date, and C2 has two older rentals with contracts. Every
        // rental is in branch MERKEZ.
        new DbManager().InUpDe($@"
            INSERT INTO YETKI_ROLLERI (K_ROL, TableYetki, UrunYetki, YenilikYetki, FinansYetki, RentaYetki, BakimYetki, EkstraYetki, KomisyonYetki) VALUES (1, '1', '1', '1', '1', '1', '1', '1', '1');
            INSERT INTO FIRMA (KODU, SQL_KEY, FIRMA_KODU, FIRMA_UNVAN, db_ismi) VALUES ('F1', 'k', 'C1', 'Örnek Turizm', 'valderel'), ('F2', 'k', 'C2', 'Euro Turizm', 'valderel');
            INSERT INTO USERS (MAIL, SIFRE, DURUM, K_ROL, NUMARA, NAME, SURNAME, KODU, USERYETKI, TAKIM, RESIM, tasarruf_kodu) VALUES
                ('ali@valderel.example', 'Parola1', 'Aktif', 1, '1', 'Ali', 'Şahin', 'F1', '1', '', '', ''),
                ('euro@valderel.example', 'Parola1', 'Aktif', 1, '2', 'Eda', 'Kaya', 'F2', '1', '', '', ''),
                ('pasif@valderel.example', 'Parola1', 'Pasif', 1, '3', 'Can', 'Ak', 'F1', '1', '', '', '');
            INSERT INTO SIRKETTAKIBI (CARIKOD, SP_SIP_NO, C_NAME, C_CALISMA, O_01_TUTAR) VALUES ('C1', 5, 'Ali Şahin', 'TL', 1500.50), ('C2', 6, 'Eda', 'EURO', 99);
            INSERT INTO Sanal_pos_hareket (SP_SIP_NO, VADE) VALUES (7, '{Gun(30)}');
            INSERT INTO tblrenta (PLAKA, KM, TARIH01, RENTA_BASLAMA_TARIHI, BIT_TARIHI, DURUM, SILINEN_KAYIT, SUBEDEV, FATURALANDI, EFATURA, CARIKOD, ACIKLAMA2, SOZLESME, SON_TUTAR, KAYNAK) VALUES
                ('34AA1', 50500, '{Gun(0)} 10:00', '{Gun(0)}', '{Gun(3)}', '3', '0', 'MERKEZ', '0', '0', 'C1', 'x', 'S1', 1000, 'Web'),
                ('34AA2', 1000, '{Gun(0)} 12:00', '{Gun(0)}', '{Gun(2)}', '11', '0', 'MERKEZ', '1', '1', 'C1', 'x', 'S2', 500.5, 'Telefon'),
                ('34AA3', 2000, '{Gun(-5)}', '{Gun(0)}', '{Gun(0)}', '0', '0', 'MERKEZ', '1', '1', 'C2', 'x', 'S3', 700, 'Web'),
                ('34AA4', 0, '{Gun(0)}', '{Gun(0)}', '{Gun(0)}', '0', '1', 'MERKEZ', '0', '0', 'C2', 'x', 'S4', 9999, 'Web'),
                ('34AA5', 0, '{Gun(0)}', '{Gun(0)}', 'Uzatma', '0', '0', 'MERKEZ', '0', '0', 'C3', '', '', 300, 'Web'),
                ('34AA6', 0, '{Gun(1)}', NULL, '{Gun(4)}', '11', '0', 'MERKEZ', '0', '0', 'C3', '', '', 400, 'Web'),
                ('34AA7', 0, '{Gun(-400)}', '{Gun(-400)}', '{Gun(-399)}', '0', '0', 'MERKEZ', '1', '1', 'C2', 'x', 'S7', 100, 'Web');
            INSERT INTO tblfilo (PLAKA, KIRA_UCRETI, SERVIS_KM, SERVIS_TARIH01, Kasko_Sigorta_Bit_Tarihi, Trafik_Sigortasi_Bit_Tarihi, Egzoz_Muayene_Gecerlilik_Tarihi, SILINEN_KAYIT) VALUES
                ('34AA1', 1000, 50000, '{Gun(-10)}', '{Gun(-5)}', '{Gun(100)}', '{Gun(-40)}', '0'),
                ('34AA2', 1000, 90000, '{Gun(-10)}', '{Gun(100)}', '{Gun(100)}', '{Gun(100)}', '0'),
                ('34AA3', 0, 0, NULL, NULL, NULL, NULL, '0'), ('34AA5', 0, 0, NULL, NULL, NULL, NULL, '0'), ('34AA6', 0, 0, NULL, NULL, NULL, NULL, '0'),
                ('34AA9', 5000, 0, NULL, NULL, NULL, NULL, '1');
            INSERT INTO vwareport5 (CARI_FIRMA_KODU, BAKIYE) VALUES ('C2', 250), ('C1', 100);");
    }

    /// <summary>
    /// Gun(-5) is five days before Bugun, written as yyyy-MM-dd, which is the form the seed's date
    /// columns use.
    /// </summary>
    public static string Gun(int gun) => Bugun.AddDays(gun).ToString("yyyy-MM-dd");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Points the app's payment and 3D settings at the local POS server's /odeme and /3d paths;
        // that server treats any path ending in /3d as the 3D step.
        builder.UseSetting("SanalPosConfig:SP_URL", $"http://127.0.0.1:{pos.Port}/odeme");
        builder.UseSetting("SanalPosConfig:PostUrl3D", $"http://127.0.0.1:{pos.Port}/3d");
    }

    /// <summary>
    /// Redirects are not followed, so tests can assert on status codes and Location headers.
    /// </summary>
    public HttpClient Istemci() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public async Task<HttpClient> GirisYap(string eposta = "ali@valderel.example", string parola = "Parola1")
    {
        HttpClient istemci = Istemci();
        HttpResponseMessage cevap = await Gonder(istemci, "/Auth/Index", ("Username", eposta), ("Password", parola));
        // A successful login answers with a redirect, while a refused one stays on the form with
        // 200 and fails here.
        Assert.Equal(HttpStatusCode.Redirect, cevap.StatusCode);
        return istemci;
    }

    public static Task<HttpResponseMessage> Gonder(HttpClient istemci, string adres, params (string, string)[] alanlar) =>
        istemci.PostAsync(adres, new FormUrlEncodedContent(alanlar.Select(a => new KeyValuePair<string, string>(a.Item1, a.Item2))));

    public static async Task<string> Metin(HttpClient istemci, string adres) => WebUtility.HtmlDecode(await istemci.GetStringAsync(adres));
}

[CollectionDefinition("Uygulama")]
public sealed class UygulamaKoleksiyonu : ICollectionFixture<Uygulama>
{
}
