/*
 * Talks to a card payment gateway over HTTP. SanalPosPayment and GetData build form fields from
 * the injected SanalPosConfig and call arguments, then hand them to Gonder, which signs and posts
 * them and returns the raw response body. GetData waits for that body synchronously and parses it
 * as a flat JSON object of strings.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ValdeRel.Models;

namespace ValdeRel.Services
{
    public class SanalPos
    {
        /// <summary>
        /// One HttpClient is shared by every instance, so all posts reuse it.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        protected readonly SanalPosConfig config;

        public SanalPos(SanalPosConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Keys are the values passed as taksit to SanalPosPayment; "0", a single payment, is sent
        /// as an empty taksit field.
        /// </summary>
        public Dictionary<string, string> GetInstallmentCounts()
        {
            return new Dictionary<string, string>
            {
                { "0", "Tek Çekim" },
                { "2", "2 Taksit" },
                { "3", "3 Taksit" },
                { "6", "6 Taksit" },
                { "9", "9 Taksit" }
            };
        }

        public Task<string> SanalPosPayment(string siparisNo, string ad, string soyad, string telefon, string eposta, string kartNo, string sonKullanma, string cvc, string taksit, string puan, string aciklama, string tutar, int birim)
        {
            // Currency follows ISO 4217 numeric codes: birim 2 gives 978, 3 gives 826, any other
            // value 949; null card fields become empty strings.
            Dictionary<string, string> alanlar = new Dictionary<string, string>
            {
                { "clientid", config.ClientId },
                { "storetype", config.StoreType },
                { "trantype", config.TranType },
                { "lang", config.Lang },
                { "okUrl", config.OkUrl },
                { "failUrl", config.FailUrl },
                { "callbackUrl", config.CallbackUrl },
                { "oid", siparisNo },
                { "BillToName", (ad + " " + soyad).Trim() },
                { "tel", telefon },
                { "email", eposta },
                { "pan", kartNo ?? "" },
                { "expiry", sonKullanma ?? "" },
                { "cv2", cvc ?? "" },
                { "taksit", taksit == "0" ? "" : taksit },
                { "desc", aciklama },
                { "amount", tutar },
                { "currency", birim == 2 ? "978" : birim == 3 ? "826" : "949" }   //  1 TL, 2 EURO, 3 STERLIN
            };
            return Gonder(config.SP_URL, alanlar);
        }

        // Üye işyerinin 3D bekleyen ödemesinin oturumunu ister: 3DSessionId, ServerTransId, 3DHtml ya da Error, ErrorMessage
        public Dictionary<string, string> GetData(string url)
        {
            Dictionary<string, string> alanlar = new Dictionary<string, string> { { "clientid", config.ClientId } };
            // Blocks the calling thread until the post completes.
            string cevap = Gonder(url, alanlar).GetAwaiter().GetResult();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(cevap)!;
        }

        private async Task<string> Gonder(string url, Dictionary<string, string> alanlar)
        {
            // Values are ordered by key with ordinal comparison, so capitals sort first, joined
            // with '|', then the store key: amount=10, BillToName=Ali and key K give "Ali|10|K".
            string veri = string.Join("|", alanlar.OrderBy(a => a.Key, StringComparer.Ordinal).Select(a => a.Value)) + "|" + config.StoreKey;
            using (IncrementalHash hash = IncrementalHash.CreateHash(new HashAlgorithmName(config.HashAlgorithm)))
            {
                hash.AppendData(Encoding.UTF8.GetBytes(veri));
                // The hash entry is added to the caller's dictionary after signing, so it is not
                // part of the signed text.
                alanlar["hash"] = Convert.ToBase64String(hash.GetHashAndReset());
            }
            // The body is returned whatever the HTTP status.
            HttpResponseMessage cevap = await httpClient.PostAsync(url, new FormUrlEncodedContent(alanlar));
            return await cevap.Content.ReadAsStringAsync();
        }
    }
}
