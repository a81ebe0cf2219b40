/*
 * Checks the dashboard pages and JSON endpoints against the rows seeded by Uygulama, logging in as
 * the default user for each call. Satir flattens a JSON row into "name=value" pairs so that a
 * whole row can be compared as one string. Detail tables are read by scraping their <tr>/<td>
 * cells.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ValdeRel.Tests;

[Collection("Uygulama")]
public class DashboardTests(Uygulama uygulama)
{
    async Task<JsonElement> Json(string adres) =>
        JsonDocument.Parse(await (await uygulama.GirisYap()).GetStringAsync("/Home/" + adres)).RootElement;

    static string Satir(JsonElement satir) => string.Join(" ", satir.EnumerateObject().Select(a => $"{a.Name}={a.Value}"));

    [Theory]
    [InlineData("Index")]
    [InlineData("Index2")]
    [InlineData("Index3")]
    public async Task Dashboard_sayfalari_acilir(string sayfa)
    {
        string html = await Uygulama.Metin(await uygulama.GirisYap(), "/Home/" + sayfa);
        Assert.Contains("/Home/GetDashboardVerileri", html);
        Assert.Contains("id=\"tumSubeler\"", html);
    }

    [Fact]
    public async Task Sayaclar_bugunun_kayitlarini_sayar()
    {
        // Traced from the seed: 34AA1 and 34AA2 start today (34AA4 is deleted and 34AA5 is
        // 'Uzatma'), only 34AA3 returns today, only 34AA2 is in state '0' or '11', and C2's
        // balance is 250.
        Assert.Equal("TUM_KIRALAR=2 DONUS=1 TUM_REZERVASYONLAR=1 ESKI_BORC=250", Satir((await Json("GetDashboardVerileri?tumSubeler=true"))[0]));
    }

    [Theory]
    [InlineData("TUM_KIRALAR", "0", "Rez. Bekleyen|0|1|1|1|", "Aktif Kira - Kapatılmamış|0|1|1|0|")]
    [InlineData("TUM_KIRALAR", "-100", "Rez. Bekleyen|0|0|0|0|", "Aktif Kira - Kapatılmamış|0|0|0|0|")]   // kaydı olmayan gün: SUM NULL
    [InlineData("DONUS", "0", "Kapatılan|1|0|0|0|")]
    [InlineData("DONUS", "-100", "Kapatılan|0|0|0|0|")]
    [InlineData("TUM_REZERVASYONLAR", "0,1", "Tüm Rezervasyonlar|0|0|2|0|")]
    [InlineData("TUM_REZERVASYONLAR", "-100", "Tüm Rezervasyonlar|0|0|0|0|")]
    [InlineData("ESKI_BORC", "0", "Eski Tarihli Bakiyeler|0|0|0|0|250 ₺")]                           // C2'nin iki eski kirası: bakiyesi bir kez
    public async Task Sayac_detayi_satirlarini_listeler(string tip, string gunler, params string[] satirlar)
    {
        // gunler holds day offsets from today, so "0,1" becomes today's and tomorrow's yyyy-MM-dd
        // joined by a comma; -100 picks a day that has no rows.
        string tarih = string.Join(",", gunler.Split(',').Select(g => Uygulama.Gun(int.Parse(g))));
        string html = await Uygulama.Metin(await uygulama.GirisYap(), $"/Home/GetDashboardDetay?tarih={tarih}&tip={tip}");

        // Each table row becomes its cell texts joined by "|", so an expected row ends in "|" when
        // its last cell is empty.
        string[] bulunan = Regex.Matches(html, @"<tr>\s*((?:<td>.*?</td>\s*)+)</tr>")
            .Select(m => string.Join("|", Regex.Matches(m.Groups[1].Value, "<td>(.*?)</td>").Select(t => t.Groups[1].Value))).ToArray();
        Assert.Equal(satirlar, bulunan);
    }

    [Fact]
    public async Task Sube_performansi_bu_ayi_ve_planlanan_geliri_hesaplar()
    {
        JsonElement sonuc = await Json("GetSubePerformans");
        JsonElement buAy = sonuc.GetProperty("performans")[0];

        Assert.Equal("4", buAy.GetProperty("KIRADA").GetString());
        Assert.Equal("2500.5", buAy.GetProperty("TOPLAMGELIR").GetString());
        // RENKLIST is split on '\n' into "state,count" lines, and Order() makes the check
        // independent of the order in which rows come back.
        Assert.Equal(new[] { "0,2", "11,1", "3,1" }, buAy.GetProperty("RENKLIST").GetString()!.Split('\n').Order());
        Assert.Equal(725m, sonuc.GetProperty("yIlPlanlanan").GetDecimal());   // 300 + 2000 * (85 * 0,25 / 100)
        Assert.Equal(20m, sonuc.GetProperty("musait").GetDecimal());          // 100 - 4 kira * 100 / 5 araç
    }

    [Fact]
    public async Task Kritik_uyarilar_kiradaki_araclarin_suresini_sayar()
    {
        Assert.Equal("kritikBakim=1 severeenBakim=0 kasko=1 trafik=0 egzoz=0", Satir((await Json("GetKritikUyarilar"))[0]));
    }

    [Fact]
    public async Task Rezervasyonlar_kaynagina_gore_sayilir()
    {
        // Only state '11' rows count here: 34AA2 by phone and 34AA6 from the web.
        Assert.Equal(new[] { "KAYNAK=Telefon ADET=1", "KAYNAK=Web ADET=1" },
            (await Json("GetRezKaynakDagilimi")).EnumerateArray().Select(Satir).Order());
    }

    [Fact]
    public async Task Finansal_ozet_ayin_gelirini_ve_acik_bakiyeyi_verir()
    {
        // AYLIK_GELIR is 1000 + 500.5 + 700 + 300 for the rows that started this month; FATURASIZ
        // counts 34AA1, 34AA5 and 34AA6; ACIK_BAKIYE is 250 + 100 across all customers.
        Assert.Equal("AYLIK_GELIR=2500.5 FATURASIZ=3 ACIK_BAKIYE=350", Satir((await Json("GetFinansalOzetData"))[0]));
    }

    [Fact]
    public async Task Takvim_silinmemis_kiralari_listeler()
    {
        JsonElement takvim = await Json("GetTakvimVerileri");
        // Only the deleted 34AA4 is missing, and 34AA5 shows its BIT_TARIHI text unchanged.
        Assert.Equal(new[] { "34AA1", "34AA2", "34AA3", "34AA5", "34AA6", "34AA7" }, takvim.EnumerateArray().Select(s => s.GetProperty("PLAKA").GetString()).Order());
        Assert.Equal("Uzatma", takvim.EnumerateArray().Single(s => s.GetProperty("PLAKA").GetString() == "34AA5").GetProperty("BIT_TARIHI").GetString());
    }
}
