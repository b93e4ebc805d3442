namespace EVSANO.Security.Services.Jwt
{
    /// <summary>
    /// Claim type names shared by the identity built here and the claims written into the token.
    /// </summary>
    public static class AuthHelper
    {
        public static string EmailClaimName = "email";
        public static string IdentifierClaimName = "id";
        public static string RolesClaimName = "roles";
    }
}
