/*
 * Carries the login and password a sign-in request submits.
 */
namespace EVSANO.Security.Models
{
    public class CredentialsModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
