/*
 * Defines claim kinds with fixed integer values 0 to 4, each carrying display text through
 * DescriptionAttribute from System.ComponentModel.
 */
using System.ComponentModel;

namespace ValdeRel.Enum
{
    public enum ClaimEnum
    {
        [Description("Personel Adı")]
        PERSONEL = 0,

        [Description("Lisans Kontrol")]
        LisansKontrol = 1,

        [Description("Lisans Ödeme Kontrol")]
        LisansOdeme = 2,

        [Description("Lisans Kullanıcılar")]
        SqlKullanicilar = 3,

        [Description("Kullacı Bilgileri")]
        KullaniciJson = 4
    }
}
