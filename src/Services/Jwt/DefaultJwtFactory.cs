/*
 * Turns a refresh-token row into a signed access token plus the data a client needs alongside it.
 * The options are validated in the constructor, so bad configuration fails when the factory is
 * resolved, not on the first login. GenerateJwt loads the user and roles and builds an identity
 * holding id, comma-joined roles and an optional email. GenerateEncodedToken then adds registered
 * claims and signs with the configured credentials. The result carries the id, the roles string,
 * the encoded token, the lifetime in seconds and the unchanged refresh token string.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using EVSANO.Security.Entities;
using EVSANO.Security.Interfaces;
using EVSANO.Security.Models;

namespace EVSANO.Security.Services.Jwt
{
    public class DefaultJwtFactory : IJwtFactory
    {
        private readonly JwtIssuerOptions _jwtOptions;
        private readonly UserManager<ApplicationUser> _userManager;

        public DefaultJwtFactory(UserManager<ApplicationUser> userManager,IOptions<JwtIssuerOptions> jwtOptions)
        {
            _userManager = userManager;
            // The options value is read once per factory instance; with transient registration
            // each resolve reads it again.
            _jwtOptions = jwtOptions.Value;
            ThrowIfInvalidOptions(_jwtOptions);
        }

        public async Task<U1JsonWebToken> GenerateJwt(RefreshToken refreshToken)
        {
            // A refresh token whose user no longer exists is treated as unauthorized, matching the
            // account service's refresh errors.
            var user = await _userManager.FindByIdAsync(refreshToken.UserId);
            if (user == null)
            {
                throw new UnauthorizedAccessException("Пользователь не найден");
            }
            var roles = await _userManager.GetRolesAsync(user);
            // Roles ["ADMIN", "USER"] become "ADMIN,USER"; a user with no roles gets an empty
            // string, which still yields a roles claim.
            var rolesStr = string.Join(",",roles);
            var identity = GenerateClaimsIdentity(user.UserName, user.Id, user.Email, rolesStr);
            if (identity == null)
            {
                throw new Exception("Ошибка входа в систему");
            }

            // Single succeeds because GenerateClaimsIdentity adds exactly one id claim and one
            // roles claim. Expires is a duration, not a timestamp: a ValidFor of 120 minutes gives
            // 7200.
            var jwt = new U1JsonWebToken
            {
                Id = identity.Claims.Single(c => c.Type == AuthHelper.IdentifierClaimName).Value,
                Roles = identity.Claims.Single(c => c.Type == AuthHelper.RolesClaimName).Value,
                AccessToken = await GenerateEncodedToken(user.UserName, identity),
                Expires = (int)_jwtOptions.ValidFor.TotalSeconds,
                RefreshToken = refreshToken.Token
            };
            return jwt;
        }

        private async Task<string> GenerateEncodedToken(string userName, ClaimsIdentity identity)
        {
            // exp and nbf come from this one reading, so they differ by exactly ValidFor; iat
            // comes from IssuedAt, which reads UtcNow again.
            var currentTime = DateTime.Now;
            var claims = new[]
            {
                 new Claim(JwtRegisteredClaimNames.Aud , _jwtOptions.Audience),
                 new Claim(JwtRegisteredClaimNames.Iss , _jwtOptions.Issuer),
                 new Claim(JwtRegisteredClaimNames.Exp , ToUnixEpochDate(currentTime.Add(_jwtOptions.ValidFor)).ToString(), ClaimValueTypes.Integer64),
                 new Claim(JwtRegisteredClaimNames.Nbf , ToUnixEpochDate(currentTime).ToString(), ClaimValueTypes.Integer64),
                 new Claim(JwtRegisteredClaimNames.Sub, userName),
                 new Claim(JwtRegisteredClaimNames.Jti, await _jwtOptions.JtiGenerator()),
                 new Claim(JwtRegisteredClaimNames.Iat, ToUnixEpochDate(_jwtOptions.IssuedAt).ToString(), ClaimValueTypes.Integer64),
                 identity.FindFirst(AuthHelper.RolesClaimName),
                 identity.FindFirst(AuthHelper.IdentifierClaimName),
            };
            var jwt = new JwtSecurityToken(issuer: _jwtOptions.Issuer, audience: _jwtOptions.Audience, claims: claims, notBefore: currentTime, expires: currentTime.Add(_jwtOptions.ValidFor),signingCredentials: _jwtOptions.SigningCredentials);
            // WriteToken produces the compact header.payload.signature string, signed with the
            // HMAC credentials set up in the module.
            var encodedJwt = new JwtSecurityTokenHandler().WriteToken(jwt);
            return encodedJwt;
        }
        /// <summary>
        /// GenericIdentity with authentication type "Token" supplies the name claim from userName;
        /// email is added only when non-empty.
        /// </summary>
        private ClaimsIdentity GenerateClaimsIdentity(string userName, string id, string email, string roles)
        {
            var claims = new List<Claim>
            {
                 new Claim(AuthHelper.IdentifierClaimName, id),
                 new Claim(AuthHelper.RolesClaimName, roles),
            };
            if (!string.IsNullOrEmpty(email))
            {
                claims.Add(new Claim(AuthHelper.EmailClaimName, email));
            }
            return new ClaimsIdentity(new GenericIdentity(userName, "Token"), claims);
        }

        /// <summary>
        /// Rounds to whole seconds since the Unix epoch after converting to UTC; for example
        /// 1970-01-01 00:01:30 UTC gives 90.
        /// </summary>
        private static long ToUnixEpochDate(DateTime date)
            => (long)Math.Round((date.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);

        private static void ThrowIfInvalidOptions(JwtIssuerOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            // Zero and negative lifetimes are both rejected, since a token would expire the moment
            // it is issued.
            if (options.ValidFor <= TimeSpan.Zero)
            {
                throw new ArgumentException("Must be a non-zero TimeSpan.", nameof(JwtIssuerOptions.ValidFor));
            }

            // Without credentials no token could be signed, so this fails at construction rather
            // than during GenerateEncodedToken.
            if (options.SigningCredentials == null)
            {
                throw new ArgumentNullException(nameof(JwtIssuerOptions.SigningCredentials));
            }

            if (options.JtiGenerator == null)
            {
                throw new ArgumentNullException(nameof(JwtIssuerOptions.JtiGenerator));
            }
        }
    }
}
