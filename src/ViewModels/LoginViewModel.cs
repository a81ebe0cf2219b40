/*
 * Carries the login form's username and password; either may be null.
 */
namespace ValdeRel.ViewModels
{
    public class LoginViewModel
    {
        public string? Username { get; set; }

        public string? Password { get; set; }
    }
}
