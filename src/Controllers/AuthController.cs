/*
 * Handles culture selection, sign-in and sign-out with cookie authentication. A POST to Index
 * looks the user up in USERS by mail and password through one DbManager. Unknown or "Pasif"
 * accounts get a model error and the view again. Otherwise two more queries run, and their columns
 * become claims in a ClaimsPrincipal that SignInAsync writes to the auth cookie. Each Select on
 * the shared DbManager replaces its Table, so each row is read before the next query runs. Logout
 * signs out of the cookie scheme and expires every request cookie plus a fixed list of names.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Claims;
using ValdeRel.Database;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using ValdeRel.ViewModels;
using static ValdeRel.Security.EncryptDecrypt;

namespace ValdeRel.Controllers
{
    public partial class AuthController : Controller
    {
        public readonly IHtmlLocalizer<AuthController> _localizer;

        [AllowAnonymous]
        public IActionResult CultureManagement(string culture, string returnUrl)
        {
            // Stores the chosen culture in the cookie that CookieRequestCultureProvider reads, in
            // the format MakeCookieValue builds, so request localization applies it on later
            // requests. RequestCulture(culture) sets both culture and UI culture from the one
            // name. A missing or unknown name makes CultureInfo throw before any cookie is
            // written. The one-year expiry keeps the choice across browser restarts.
            Response.Cookies.Append(
                CookieRequestCultureProvider.DefaultCookieName,
                CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
                new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1) }
            );
            // LocalRedirect accepts only local URLs. An absolute URL to another host makes it
            // throw InvalidOperationException instead of redirecting.
            return LocalRedirect(returnUrl);
        }
        [AllowAnonymous]
        public IActionResult Index(string ReturnUrl)
        {
            // Falls back to the Home index when no return URL is given, so ViewBag.ReturnUrl is
            // never null for the view.
            ViewBag.ReturnUrl = ReturnUrl is null ? "/Home/Index" : ReturnUrl;
            return View();
        }
        [AllowAnonymous]
        [HttpPost]
        public async Task<IActionResult> Index(LoginViewModel model)
        {
            // Claims are filled only on the success path; both failure branches leave the list
            // empty.
            List<Claim> claims = new List<Claim>();
            DbManager dataBase = new DbManager();

            // First query only checks that a row matches both mail and SIFRE, and reads its
            // status. A null username or password is sent as DBNull. Under the default ANSI_NULLS
            // setting, "= NULL" matches nothing, so such a post ends in the no-row branch.
            dataBase.Select("Select DURUM,TAKIM,RESIM from USERS where mail=@mail and SIFRE=@sifre",
                new SqlParameter("@mail", (object?)model.Username ?? DBNull.Value),
                new SqlParameter("@sifre", (object?)model.Password ?? DBNull.Value));
            if (!dataBase.SatirVarMi)
            {
                // An empty key makes this a model-level error, shown by a validation summary
                // rather than next to a field. IsVisible tells the view to show it.
                ModelState.AddModelError(
                    string.Empty,
                    "Hatalı Kullanıcı Bilgisi Girdiniz!"
                );
                ViewBag.IsVisible = true;
            }

            else
            {
                // Only the first returned row is checked. A DURUM of exactly "Pasif" blocks
                // sign-in with the same redisplay as a failed lookup; any other value, including
                // empty, continues.
                if (dataBase.Table.Rows[0]["DURUM"].ToString() == "Pasif")
                {
                    ModelState.AddModelError(
                        string.Empty,
                        "Kullanıcınız Pasif Konumda."
                    );
                    ViewBag.IsVisible = true;
                }

                else

                {


                    // Joins the user to YETKI_ROLLERI on K_ROL, with the mail and password filters
                    // placed in the ON clause. With an INNER JOIN that filters the same way a
                    // WHERE would. A user whose K_ROL has no role row yields an empty table, and
                    // Rows[0] then throws; nothing here catches it.
                    dataBase.Select("Select U.K_ROL,U.MAIL,U.NUMARA,U.NAME,U.SURNAME,U.KODU,U.USERYETKI,U.TAKIM,U.RESIM,R.TableYetki,R.UrunYetki,R.YenilikYetki,R.FinansYetki,R.RentaYetki,R.BakimYetki,R.EkstraYetki,R.KomisyonYetki FROM USERS U INNER JOIN YETKI_ROLLERI R ON U.K_ROL=R.K_ROL and U.MAIL=@mail and U.SIFRE=@sifre",
                        new SqlParameter("@mail", (object?)model.Username ?? DBNull.Value),
                        new SqlParameter("@sifre", (object?)model.Password ?? DBNull.Value));

                    DataRow loggedInUserInfo = dataBase.Table.Rows[0];

                    // Claim types are plain strings that readers must match exactly. A DBNull
                    // column turns into an empty string through ToString(), so the claim is still
                    // added, with an empty value.
                    claims.Add(new Claim("KullaniciK_ROL", loggedInUserInfo["K_ROL"].ToString()));
                    claims.Add(new Claim("KullaniciMAIL", loggedInUserInfo["MAIL"].ToString()));
                    claims.Add(new Claim("KullaniciNUMARA", loggedInUserInfo["NUMARA"].ToString()));
                    claims.Add(new Claim("KullaniciNAME", loggedInUserInfo["NAME"].ToString()));
                    claims.Add(new Claim("KullaniciSURNAME", loggedInUserInfo["SURNAME"].ToString()));
                    claims.Add(new Claim("KullaniciKODU", loggedInUserInfo["KODU"].ToString()));
                    claims.Add(new Claim("KullaniciUSERYETKI", loggedInUserInfo["USERYETKI"].ToString()));
                    claims.Add(new Claim("KullaniciTAKIM", loggedInUserInfo["TAKIM"].ToString()));
                    claims.Add(new Claim("KullaniciRESIM", loggedInUserInfo["RESIM"].ToString()));
                    claims.Add(new Claim("KullaniciTableYetki", loggedInUserInfo["TableYetki"].ToString()));
                    claims.Add(new Claim("KullaniciUrunYetki", loggedInUserInfo["UrunYetki"].ToString()));
                    claims.Add(new Claim("KullaniciYenilikYetki", loggedInUserInfo["YenilikYetki"].ToString()));
                    claims.Add(new Claim("KullaniciFinansYetki", loggedInUserInfo["FinansYetki"].ToString()));
                    claims.Add(new Claim("KullaniciRentaYetki", loggedInUserInfo["RentaYetki"].ToString()));
                    claims.Add(new Claim("KullaniciBakimYetki", loggedInUserInfo["BakimYetki"].ToString()));
                    claims.Add(new Claim("KullaniciEkstraYetki", loggedInUserInfo["EkstraYetki"].ToString()));
                    claims.Add(new Claim("KullaniciKomisyonYetki", loggedInUserInfo["KomisyonYetki"].ToString()));


                    // Keyed on mail alone, with an implicit join of users to FIRMA on kodu. When
                    // several FIRMA rows share the code, Rows[0] takes whichever comes first,
                    // since the query has no ORDER BY.
                    dataBase.Select("Select U.kodu,SQL_KEY,u.MAIL,FIRMA_KODU,FIRMA_UNVAN,u.tasarruf_kodu,db_ismi from users u,FIRMA where u.kodu=FIRMA.kodu and u.MAIL=@mail",
                        new SqlParameter("@mail", (object?)model.Username ?? DBNull.Value));

                    DataRow loggedInFirmaInfo = dataBase.Table.Rows[0];
                    claims.Add(new Claim("FirmaKODU", loggedInFirmaInfo["kodu"].ToString()));
                    claims.Add(new Claim("FirmaKey", loggedInFirmaInfo["SQL_KEY"].ToString()));
                    claims.Add(new Claim("FirmaKULLANICIKODU", loggedInFirmaInfo["MAIL"].ToString()));
                    // HomeController reads this claim back by the name "FirmaCARIKOD", so the type
                    // string must stay in step.
                    claims.Add(new Claim("FirmaCARIKOD", loggedInFirmaInfo["FIRMA_KODU"].ToString()));
                    claims.Add(new Claim("FirmaCARIUNVANI", loggedInFirmaInfo["FIRMA_UNVAN"].ToString()));
                    claims.Add(new Claim("FirmaLOGO", loggedInFirmaInfo["tasarruf_kodu"].ToString()));   //  logoyu şimdilik böyle boş yere tasarruf koduna gönderiyorum
                    claims.Add(new Claim("FirmaDBADI", loggedInFirmaInfo["db_ismi"].ToString()));

                    _SessionService.SetUsername(model.Username);

                    // Passing an authentication type ("doLogin") is what makes
                    // Identity.IsAuthenticated true. A ClaimsIdentity built without one reports
                    // unauthenticated.
                    var userIdentity = new ClaimsIdentity(claims, "doLogin");

                    ClaimsPrincipal userPrincipal = new ClaimsPrincipal(userIdentity);
                    // With no scheme given, SignInAsync uses the app's default sign-in scheme.
                    await HttpContext!.SignInAsync(userPrincipal);
                    // SignInAsync only sets the cookie for later requests. Assigning
                    // HttpContext.User makes the new claims visible for the rest of this request.
                    HttpContext!.User = userPrincipal;
                    // Records the sign-in moment in server-local time, formatted with the current
                    // culture, under the cookie name held in session_controldatetime. Logout
                    // deletes the same name.
                    Response.Cookies?.Append(session_controldatetime, DateTime.Now.ToString());

                    // Redirect accepts absolute URLs as well as local paths. Without a return URL
                    // the user lands on Home/Index.
                    if (ReturnUrl != null)
                    {
                        return Redirect(ReturnUrl);
                    }

                    return RedirectToAction("Index", "Home");

                }



            }

            // Reached only from the two failure branches. ModelState carries the error for the
            // redisplayed view.
            return View();
        }
        public async Task<IActionResult> Logout()
        {
            HttpContext context = ControllerContext.HttpContext;
            // Signing out of the cookie scheme expires the auth cookie. The loop below also
            // expires every other cookie the browser sent.
            await context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            foreach (var cookie in Request.Cookies)
                Response.Cookies.Delete(cookie.Key);        // Bütün cookie leri siler

            // The names below are expired even when the request did not carry them. For cookies it
            // did carry, this repeats the loop's deletion.
            Response.Cookies?.Delete("sha");
            Response.Cookies?.Delete("unl");
            Response.Cookies?.Delete("kar");
            Response.Cookies?.Delete("ip");
            Response.Cookies?.Delete("port");
            Response.Cookies?.Delete("e_posta");
            Response.Cookies?.Delete("parola");
            Response.Cookies?.Delete("m_ip");
            Response.Cookies?.Delete("m_port");
            Response.Cookies?.Delete("conn_baglan");
            Response.Cookies?.Delete("mail_sun");
            Response.Cookies?.Delete("ofis_rez");
            Response.Cookies?.Delete("betopos_baslik");
            Response.Cookies?.Delete("m_sadakat");
            Response.Cookies?.Delete("m_parapuan");
            Response.Cookies?.Delete("m_findeks");
            Response.Cookies?.Delete("m_tablet");
            Response.Cookies?.Delete("m_efatura");
            Response.Cookies?.Delete("m_anket");
            Response.Cookies?.Delete("m_pos_taksit");
            Response.Cookies?.Delete("eftsartsil");
            Response.Cookies?.Delete("betoline_eft");
            Response.Cookies?.Delete("donus");
            Response.Cookies?.Delete("kabu_gonder");
            Response.Cookies?.Delete("m_onlineimza");
            Response.Cookies?.Delete("m_kabis");
            Response.Cookies?.Delete("finans_bot");
            Response.Cookies?.Delete("m_connection_timeout");   

            Response.Cookies?.Delete("SRXLOGIN%3ALASTUSERINFO");   // SRXLOGIN:LASTUSERINFO, kodlanmış: ASP.NET Core 5+ geçersiz çerez adını kodlamaz, hata verir
            Response.Cookies?.Delete("__RequestVerificationToken");
            Response.Cookies?.Delete("lst");
            Response.Cookies?.Delete("ruf");
            Response.Cookies?.Delete("usn");
            // Removes the sign-in time stamp written at login under the same name.
            Response.Cookies?.Delete(session_controldatetime);
            Response.Cookies?.Delete("finans_stokkullan");
            Response.Cookies?.Delete("bolge");
            Response.Cookies?.Delete("finans_sat%C4%B1rdus");   // finans_satırdus, kodlanmış
            Response.Cookies?.Delete("nf_kategori");
            Response.Cookies?.Delete("clickcount");
            Response.Cookies?.Delete("finans_iskontosil");
            Response.Cookies?.Delete("kirabilir");
            Response.Cookies?.Delete("a1");
            Response.Cookies?.Delete("a13");
            Response.Cookies?.Delete("elleg");
            Response.Cookies?.Delete("rez_uyari");
            Response.Cookies?.Delete("rez_iptno");
            Response.Cookies?.Delete("rez_damga");
            Response.Cookies?.Delete("cari_damga");
            Response.Cookies?.Delete("yeni_foto");
            Response.Cookies?.Delete("yeni_stok");
            Response.Cookies?.Delete("poscihazsil");
            Response.Cookies?.Delete("mail_hostpassword");
            Response.Cookies?.Delete("mail_hostport");
            Response.Cookies?.Delete("mail_hostmail");
            Response.Cookies?.Delete("mail_hostip");
            Response.Cookies?.Delete("arsbu");
            Response.Cookies?.Delete("chose_record");
            Response.Cookies?.Delete("Tarih");
            Response.Cookies?.Delete("Sira");
            Response.Cookies?.Delete("Sutun");
            Response.Cookies?.Delete("Group");
            Response.Cookies?.Delete("pos_bakim_gunler");
            Response.Cookies?.Delete("pos_tekli_bakim_gunler");
            Response.Cookies?.Delete("arsa_kirala");
            Response.Cookies?.Delete("dusurol");
            Response.Cookies?.Delete("rez_iptal");
            Response.Cookies?.Delete("rez_tamiratsebep");
            Response.Cookies?.Delete("enable_multiple_rent");


            // Sends the user back to the GET login page of this controller.
            return RedirectToAction("Index", "Auth");
        }
    }
}
