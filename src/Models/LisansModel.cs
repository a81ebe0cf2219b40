/*
 * Holds one license record as a flat set of auto-properties: contact details, module fields,
 * device and connection details, fees, period dates and two day counts. It has no behaviour of its
 * own, so every value comes from whatever code or mapper fills it, and unset members keep their
 * type defaults.
 */
namespace ValdeRel.Models;


public class LisansModel
{

    #region 🔹 Temel Lisans Bilgileri

    public int SN { get; set; }
    public int DURUM { get; set; }
    public string MUSTERI_NO { get; set; }
    public string E_POSTA { get; set; }
    public string PAROLA { get; set; }
    public string PROGRAM_KODU { get; set; }
    public string PROGRAM_ADI { get; set; }
    public string TICARI_UNVAN { get; set; }
    public string YETKILI { get; set; }
    public string TELEFON { get; set; }

    #endregion

    #region 🔹 Modül (M_) Alanları

    /// <summary>
    /// Module fields are strings, not bools, so this class sets no rule on which values mean a
    /// module is on.
    /// </summary>
    public string M_SMS { get; set; }
    public string M_BUTCE { get; set; }
    public string M_SANALPOS { get; set; }
    public string M_BETOPOS { get; set; }
    public string M_SADAKAT { get; set; }
    public string M_PARAPUAN { get; set; }
    public string M_FINDEKS { get; set; }
    public string M_TABLET { get; set; }
    public string M_EFATURA { get; set; }
    public string M_ANKET { get; set; }
    public string M_POS_TAKSIT { get; set; }
    public string M_ONLINEIMZA { get; set; }
    public string M_KABIS { get; set; }

    #endregion

    #region 🔹 Teknik & Cihaz Bilgileri

    public string IP { get; set; }
    /// <summary>
    /// DEVICEID and ACIKLAMA are typed object, so they hold whatever is assigned and need a cast or
    /// ToString when read.
    /// </summary>
    public object DEVICEID { get; set; }
    public object ACIKLAMA { get; set; }
    public string GIB { get; set; }
    public string CEZA { get; set; }

    #endregion

    #region 🔹 Fiyatlandırma Bilgileri

    /// <summary>
    /// Fees are double, so sums and comparisons follow binary floating-point rounding rather than
    /// exact decimal amounts.
    /// </summary>
    public double E_FATURA_UCRET { get; set; }
    public double YILLIK_UCRET { get; set; }
    public double SERVIS_UCRET { get; set; }
    public double PARAPUAN_UCRET { get; set; }
    public double ANKET_UCRET { get; set; }
    public double POS_TAKSIT_UCRET { get; set; }
    public double CLOUD_UCRET { get; set; }
    public double MITATEC_POS_YILLIK { get; set; }
    public double MAIL_HOS_UCRET { get; set; }

    #endregion

    #region 🔹 Tarih Bilgileri

    /// <summary>
    /// Dates are non-nullable, so an unset one holds DateTime.MinValue, and a check for a missing
    /// date has to compare against that value.
    /// </summary>
    public DateTime CLOUD_BAS { get; set; }
    public DateTime CLOUD_BIT { get; set; }
    public DateTime SERVIS_BASKULTARIH { get; set; }
    public DateTime SERVIS_SONKULTARIH { get; set; }
    public DateTime POS_BASKULTARIH { get; set; }
    public DateTime POS_SONKULTARIH { get; set; }
    public DateTime MAIL_HOST_BASKULTARIH { get; set; }
    public DateTime MAIL_HOST_SONKULTARIH { get; set; }
    public DateTime YILLIK_BASKULTARIH { get; set; }
    public DateTime YILLIK_SONKULTARIH { get; set; }
    public string YILLIK_ODEME { get; set; }

    #endregion

    #region 🔹 Güncelleme & Bağlantı Bilgileri

    public string GUNCELLEME_DURUM { get; set; }
    public string CHAT_ID { get; set; }
    public string CHAT_IP { get; set; }
    public string CHAT_PORT { get; set; }
    public string KIMLIKSERVIS_URL { get; set; }
    public string MOBILSERVIS_URL { get; set; }
    public string OTOMASYON_IP { get; set; }
    public string DATABASE_IP { get; set; }
    public string DATABASE_ADI { get; set; }
    public string DATABASE_PASSWORD { get; set; }
    public string DATABASE_USERNAME { get; set; }
    public string DATABASE_PORT { get; set; }
    public string UPDATE_URL { get; set; }
    public string UPDATE_FOLDER { get; set; }

    #endregion

    #region 🔹 Diğer Bilgiler

    public string MOBIL_TESLIMAT { get; set; }
    public string IMZA { get; set; }
    /// <summary>
    /// False unless a filler sets it.
    /// </summary>
    public bool DEMO_LISANS { get; set; }
    public DateTime SERVERTARIH { get; set; }

    #endregion

    #region 🔹 Hesaplanan Alanlar (DTO Amaçlı)

    /// <summary>
    /// Plain settable counts that default to 0; nothing in this class derives them from the SERVIS_
    /// or POS_ dates.
    /// </summary>
    public int serviskalangun { get; set; }
    public int poskalangun { get; set; }

    #endregion

}
