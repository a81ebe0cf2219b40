/*
 * Holds string settings for a 3D post flow: client and store credentials, SP_ login fields,
 * transaction type, currency, language, hash algorithm, and post, success, failure and callback
 * URLs. Nothing here validates or defaults them.
 */
namespace ValdeRel.Models
{
    public class SanalPosConfig
    {
        public string ClientId { get; set; }
        public string StoreKey { get; set; }
        public string StoreType { get; set; }
        public string SP_NAME { get; set; }
        public string SP_PASSWORD { get; set; }
        public string SP_URL { get; set; }
        public string TranType { get; set; }
        public string Currency { get; set; }
        public string Lang { get; set; }
        public string HashAlgorithm { get; set; }
        public string PostUrl3D { get; set; }
        public string OkUrl { get; set; }
        public string FailUrl { get; set; }
        public string CallbackUrl { get; set; }
    }
}
