/*
 * Stores the username in the current request's session under "Username".
 */
namespace ValdeRel.Services
{
    public class SessionService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public SessionService(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public void SetUsername(string username)
        {
            // Needs an active request with session middleware; outside a request HttpContext is
            // null and this throws.
            _httpContextAccessor.HttpContext!.Session.SetString("Username", username);
        }
    }
}
