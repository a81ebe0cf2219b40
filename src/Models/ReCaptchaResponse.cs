/*
 * Carries the success flag and error code list of a reCAPTCHA verification reply.
 */
namespace ValdeRel.Models
{
    public class ReCaptchaResponse
    {
        public bool success { get; set; }

        public string[] error_codes { get; set; }
    }
}
