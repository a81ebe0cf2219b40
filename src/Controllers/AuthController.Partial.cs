/*
 * Gives AuthController its localizer and SessionService through the constructor, and binds
 * ReturnUrl from posted forms so a login action can read it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using ValdeRel.Services;

namespace ValdeRel.Controllers
{
    public partial class AuthController
    {
        private readonly SessionService _SessionService;

        // Giriş formunun gizli alanından gelir
        [BindProperty]
        public string? ReturnUrl { get; set; }

        public AuthController(IHtmlLocalizer<AuthController> localizer, SessionService sessionService)
        {
            _localizer = localizer;
            _SessionService = sessionService;
        }
    }
}
