/*
 * Declares account operations: finding users, registering and signing in, which return a
 * U1JsonWebToken, refreshing and revoking refresh tokens, and reading or changing user claims by
 * user id.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using EVSANO.Security.Entities;
using EVSANO.Security.Models;

namespace EVSANO.Security.Interfaces
{
    public interface IAccountService
    {
        Task<ApplicationUser> FindById(string id);

        /// <summary>
        /// Two registration overloads, chosen by model type; the second takes a
        /// RegistrationByEmailOrPhoneNumberModel.
        /// </summary>
        Task<U1JsonWebToken> SignUpAsync(RegistrationModel model);

        Task<U1JsonWebToken> SignUpAsync(RegistrationByEmailOrPhoneNumberModel model);

        Task<U1JsonWebToken> SignInAsync(CredentialsModel model);

        Task<U1JsonWebToken> RefreshAccessTokenAsync(string token);

        /// <summary>
        /// Refresh tokens can be revoked either by the token string or for a given user.
        /// </summary>
        Task RevokeRefreshToken(string token);

        Task RevokeRefreshToken(ApplicationUser user);

        /// <summary>
        /// Adds one claim of the given type and value; removeOthers is passed through to the
        /// implementation.
        /// </summary>
        Task AddClaimAsync(string userId, string type, string value, bool removeOthers);

        Task<List<Claim>> GetClaimsAsync(string userId, string type);

        Task<List<string>> GetClaimValuesAsync(string userId, string type);

        Task RemoveClaimAsync(string userId, Claim claim);
    }
}
