/*
 * Holds three SIRKETTAKIBI columns as strings, empty until filled.
 */
namespace ValdeRel.Models
{
    public class SirketTakibiModel
    {
        public string C_NAME { get; set; } = "";
        public string C_CALISMA { get; set; } = "";
        public string O_01_TUTAR { get; set; } = "";
    }
}
