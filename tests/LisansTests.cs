/*
 * Covers the license payment path: the reminder link, the installment options, a card post that
 * the app sends to the POS server configured by Uygulama, and a query error raised directly from
 * DbManager.
 */
using System.Data.SqlClient;
using System.Text.Json;
using ValdeRel.Database;
using Xunit;

namespace ValdeRel.Tests;

[Collection("Uygulama")]
public class LisansTests(Uygulama uygulama)
{
    [Fact]
    public async Task Hatirlatma_odeme_sayfasina_goturur_ve_form_taksitleri_listeler()
    {
        HttpClient istemci = await uygulama.GirisYap();
        Assert.Contains("href=\"/Lisans/Odeme\"", await Uygulama.Metin(istemci, "/Lisans/OdemeHatirlatma"));

        string form = await Uygulama.Metin(istemci, "/Lisans/Odeme");

        Assert.Contains("<option value=\"0\">Tek Çekim</option>", form);
        Assert.Contains("<option value=\"6\">6 Taksit</option>", form);
    }

    /// <summary>
    /// Both currencies have to give result true with an empty message. An empty card number has to
    /// give "Kart numarası girilmedi.", the text that SanalPosStandIn returns for a missing pan.
    /// </summary>
    [Theory]
    [InlineData("ali@valderel.example", "4546711234567894", true, "")]          // TL
    [InlineData("euro@valderel.example", "4546711234567894", true, "")]         // EURO
    [InlineData("ali@valderel.example", "", false, "Kart numarası girilmedi.")]
    public async Task Kart_odemesi_3D_dogrulamaya_gider(string eposta, string kartNo, bool sonuc, string mesaj)
    {
        HttpClient istemci = await uygulama.GirisYap(eposta);

        HttpResponseMessage cevap = await Uygulama.Gonder(istemci, "/Lisans/OdemePost",
            ("cardnumber", kartNo), ("ccname", "Ali Şahin"), ("ccexp", "12/30"), ("cvc", "000"));

        JsonElement json = JsonDocument.Parse(await cevap.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(sonuc, json.GetProperty("result").GetBoolean());
        Assert.Equal(mesaj, json.GetProperty("message").GetString());
    }

    [Fact]
    public void Olmayan_sutun_SqlException_verir()
    {
        // A column that does not exist has to surface as a SqlException whose message names that
        // column.
        SqlException hata = Assert.Throws<SqlException>(() => new DbManager().Select("SELECT YOK FROM SIRKETTAKIBI"));
        Assert.Contains("YOK", hata.Message);
    }
}
