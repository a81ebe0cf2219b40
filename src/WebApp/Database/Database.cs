/*
 * Supplies configuration values through instance methods: connection strings, user code, reCAPTCHA
 * keys, firm name, support mail and image markup. Only the two connection-string methods consult
 * the environment, both reading VALDEREL_DB; every other method returns a constant.
 */
namespace ValdeRel.Database
{
    public partial class Database
    {
        /// <summary>
        /// Reads VALDEREL_DB on each call and falls back to the fixed string when it is unset;
        /// ConnectionString, which DbManager uses, repeats this, so a change to one must be made in
        /// both.
        /// </summary>
        public string lisans_ConnectString()
        {
            return Environment.GetEnvironmentVariable("VALDEREL_DB") ?? @"server=tcp:db.example,47433;user id = <DB_USER>;password = <DB_PASSWORD>;database=<DB_NAME>";
        } 

        public string ConnectionString()
        {
            return Environment.GetEnvironmentVariable("VALDEREL_DB") ?? @"server=tcp:db.example,47433;user id = <DB_USER>;password = <DB_PASSWORD>;database=<DB_NAME>";
        }

       
        public string GetUserCode()
        {
            return @"<DB_USER>";
        }

        public string reCAPTCHASitekey()
        {
            return @"<RECAPTCHA_SITE_KEY>";
        }

        public string reCAPTCHAServerkey()
        {
            return @"<RECAPTCHA_SECRET_KEY>";
        }

        public string FirmaAdi()
        {
            return "Mitatec";
        }

        public string CompanyMail()
        {
            return "destek@mail.example";
        }

        /// <summary>
        /// Returns ready HTML markup; writing it through an encoding helper would show the tags as
        /// text.
        /// </summary>
        public string Logo()
        { 
            return "<img src=https://static.example/image/logo/mitatec.png width=80 height=20>";
        }

        public string LoginImage()
        {
            return "<img src=https://static.example/image/logo/loginpage.png height=350 width=350/>";
        }
    }
}
