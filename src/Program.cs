/*
 * Configures the web app: localized MVC views, cookie login required on every endpoint not marked
 * anonymous, session storage, a scoped SessionService, and SanalPosConfig bound from the
 * configuration section of the same name. Requests then get Turkish or English culture from a
 * cookie, Turkish by default, and go to the default controller route.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Localization;
using ValdeRel.Models;
using ValdeRel.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddLocalization();
builder.Services.AddControllersWithViews().AddViewLocalization();
// Unauthenticated requests are redirected to /Auth/Index, which must allow anonymous access or the
// redirect would repeat.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/Auth/Index");
// [AllowAnonymous] olmayan her yerde giriş gerekir
builder.Services.AddAuthorization(options =>
    options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());
builder.Services.AddSession();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<SessionService>();
builder.Services.Configure<SanalPosConfig>(builder.Configuration.GetSection(nameof(SanalPosConfig)));

var app = builder.Build();

// Dil, Auth/CultureManagement'ın yazdığı çerezden
app.UseRequestLocalization(new RequestLocalizationOptions
{
    RequestCultureProviders = new List<IRequestCultureProvider> { new CookieRequestCultureProvider() }
}.SetDefaultCulture("tr-TR")
    .AddSupportedCultures("tr-TR", "en-US")
    .AddSupportedUICultures("tr-TR", "en-US"));
// Routing must precede authorization so an endpoint's [AllowAnonymous] is seen, and authentication
// must run before authorization so User is filled.
app.UseRouting();
app.UseSession();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();
