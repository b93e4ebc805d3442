/*
 * Runs sign-in, sign-up, refresh-token handling and claim editing on top of the ASP.NET Core
 * Identity user manager and a data store holding refresh-token rows. Sign-in and both sign-up
 * paths end in the private GenerateJwt, which finds the user's refresh-token row by first match on
 * UserId, creates it or re-issues it if revoked, and hands it to the injected JWT factory.
 * Refreshing looks a row up by its token string. Revoking only sets its Revoked flag, so the next
 * sign-in issues a fresh token string.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using EVSANO.Core.Exceptions;
using EVSANO.DataAccess.Interfaces;
using EVSANO.Security.Entities;
using EVSANO.Security.Extensions;
using EVSANO.Security.Interfaces;
using EVSANO.Security.Models;

namespace EVSANO.Security.Services
{
    public class DefaultAccountService : IAccountService
    {
        private readonly IJwtFactory _jwtFactory;
        private readonly IDataStore _dataStore;
        private readonly UserManager<ApplicationUser> _userManager;
        public DefaultAccountService(UserManager<ApplicationUser> userManager, IJwtFactory jwtFactory, IDataStore dataStore)
        {
            _userManager = userManager;
            _jwtFactory = jwtFactory;
            _dataStore = dataStore;
        }

        public async Task<ApplicationUser> FindById(string id)
        {
            return await _userManager.FindByIdAsync(id);
        }

        public async Task<U1JsonWebToken> RefreshAccessTokenAsync(string token)
        {
            // Exact match on the token string; a missing row and a revoked row are both rejected
            // with UnauthorizedAccessException.
            var refreshToken = _dataStore.GetAll<RefreshToken>().FirstOrDefault(x => x.Token == token);
            if (refreshToken == null)
            {
                throw new UnauthorizedAccessException("Refresh token не найден");
            }
            if (refreshToken.Revoked)
            {
                throw new UnauthorizedAccessException("Refresh token был отозван");
            }
            // The refresh token is not rotated here: the factory copies the same token string into
            // the result, so a client can keep reusing it until it is revoked.
            var jwt = await _jwtFactory.GenerateJwt(refreshToken);
            return jwt;
        }
        /// <summary>
        /// Idempotent: an unknown or already revoked token returns without writing anything.
        /// </summary>
        public async Task RevokeRefreshToken(string token)
        {
            var refreshToken = _dataStore.GetAll<RefreshToken>().FirstOrDefault(x => x.Token == token);
            if (refreshToken == null)
            {
                return;
            }
            if (refreshToken.Revoked == true)
            {
                return;
            }
            refreshToken.Revoked = true;
            await _dataStore.UpdateAsync(refreshToken);
        }

        public async Task RevokeRefreshToken(ApplicationUser user)
        {
            // Uses the same first-match-by-UserId lookup as GenerateJwt, so this revokes the row a
            // later sign-in would reuse, and that sign-in then replaces its token string.
            var refreshToken = _dataStore.GetAll<RefreshToken>().FirstOrDefault(x => x.UserId == user.Id);
            if (refreshToken == null)
            {
                return;
            }
            if (refreshToken.Revoked == true)
            {
                return;
            }
            refreshToken.Revoked = true;
            await _dataStore.UpdateAsync(refreshToken);
        }

        public async Task<U1JsonWebToken> SignInAsync(CredentialsModel model)
        {
            // Blank credentials return null rather than throwing, so callers must handle a null
            // result.
            if (string.IsNullOrEmpty(model.UserName) || string.IsNullOrEmpty(model.Password)) return null;
            // сначала проверить по UserName, потом по Email, потом по PhoneNumber
            var userToVerify = await _userManager.FindByNameAsync(model.UserName)
                ?? await _userManager.FindByEmailAsync(model.UserName)
                ?? await _userManager.FindByPhoneNumber(model.UserName);
            if (userToVerify == null) throw new U1ValidationException("Пользователь не найден");
            // An unknown login and a wrong password raise different messages; both are validation
            // exceptions.
            if (await _userManager.CheckPasswordAsync(userToVerify, model.Password))
            {
                return await GenerateJwt(userToVerify);
            }
            throw new U1ValidationException("Неверный логин или пароль");
        }

        /// <summary>
        /// The order matters: uniqueness checks run before CreateAsync, the USER role is added only
        /// after creation succeeds, and tokens are issued last, so a failed creation leaves no role
        /// and no refresh-token row.
        /// </summary>
        public async Task<U1JsonWebToken> SignUpAsync(RegistrationModel model)
        {
            var user = new ApplicationUser
            {
                LastName = model.LastName,
                FirstName = model.FirstName,
                Patronymic = model.Patronymic,
                UserName = model.UserName,
                PhoneNumber = model.PhoneNumber,
                Email = model.Email,
                CreationTime = DateTime.Now
            };
            await CheckIfUserExists(user);
            var result = await _userManager.CreateAsync(user, model.Password);
            // Identity's errors are joined with "; ", so two errors "A" and "B" give the prefix
            // followed by "A; B".
            if (!result.Succeeded) throw new U1ValidationException("Ошибка создания пользователя: " + string.Join("; ", result.Errors.Select(x=>x.Description)));
            await _userManager.AddToRoleAsync(user, BaseRoles.User);
            return await GenerateJwt(user);
        }

        public async Task<U1JsonWebToken> SignUpAsync(RegistrationByEmailOrPhoneNumberModel model)
        {
            // Whitespace-only values count as missing, so at least one real contact value is
            // needed before any lookup runs.
            if (string.IsNullOrWhiteSpace(model.Email) && string.IsNullOrWhiteSpace(model.PhoneNumber))
            {
                throw new U1ValidationException("Ошибка создания пользователя: электронная почта или номер телефона не указаны");
            }
            var user = new ApplicationUser
            {
                LastName = model.LastName,
                FirstName = model.FirstName,
                Patronymic = model.Patronymic,
                UserName = model.UserName,
                PhoneNumber = model.PhoneNumber,
                Email = model.Email,
                CreationTime = DateTime.Now
            };
            await CheckIfUserExists(user);
            var result = await _userManager.CreateAsync(user, model.Password);
            if (!result.Succeeded) throw new U1ValidationException("Ошибка создания пользователя: " + string.Join("; ", result.Errors.Select(x => x.Description)));
            await _userManager.AddToRoleAsync(user, BaseRoles.User);
            return await GenerateJwt(user);
        }

        /// <summary>
        /// Throws on the first conflict, checking login, then email, then phone; a blank email or
        /// phone is skipped, so several accounts can exist without either.
        /// </summary>
        private async Task CheckIfUserExists(ApplicationUser user)
        {
            // Проверяем, что пользователя с таким логином не существует
            var userByName = await _userManager.FindByNameAsync(user.UserName);
            if (userByName != null)
            {
                throw new U1ValidationException("Ошибка создания пользователя: Пользователь с таким логином уже существует " + user.UserName);
            }
            // Проверяем, что пользователя с таким email не существует
            var userByEmail = !string.IsNullOrWhiteSpace(user.Email) ? await _userManager.FindByEmailAsync(user.Email) : null;
            if (userByEmail != null)
            {
                throw new U1ValidationException("Ошибка создания пользователя: Пользователь с такой электронной почтой уже существует " + user.Email);
            }
            // Проверяем, что пользователя с таким PhoneNumber не существует
            var userByPhone = !string.IsNullOrWhiteSpace(user.PhoneNumber) ? await _userManager.FindByPhoneNumber(user.PhoneNumber) : null;
            if (userByPhone != null)
            {
                throw new U1ValidationException("Ошибка создания пользователя: Пользователь с таким телефонным номером уже существует " + user.PhoneNumber);
            }
        }

        /// <summary>
        /// Keeps one refresh-token row per user by first match on UserId; a new row gets a GUID in
        /// "N" format, 32 hex digits with no dashes.
        /// </summary>
        private async Task<U1JsonWebToken> GenerateJwt(ApplicationUser user)
        {
            var refreshToken = _dataStore.GetAll<RefreshToken>().FirstOrDefault(x => x.UserId == user.Id);
            if (refreshToken == null)
            {
                refreshToken = new RefreshToken
                {
                    UserId = user.Id,
                    Revoked = false,
                    Token = Guid.NewGuid().ToString("N")
                };
                await _dataStore.CreateAsync(refreshToken);
            }
            // A revoked row is re-enabled with a new token string, so the string that was revoked
            // stays unusable; a row that is not revoked is reused as is, so repeated sign-ins
            // share one refresh token.
            if (refreshToken.Revoked)
            {
                refreshToken.Revoked = false;
                refreshToken.Token = Guid.NewGuid().ToString("N");
                await _dataStore.UpdateAsync(refreshToken);
            }
            var jwt = await _jwtFactory.GenerateJwt(refreshToken);
            return jwt;
        }

        /// <summary>
        /// With removeOthers, every claim of this type is dropped first. Claims are then re-read so
        /// the duplicate check sees the result of the removal. Example: with (role, a) and (role,
        /// b), adding (role, b) without removeOthers changes nothing, and with removeOthers it
        /// leaves only (role, b).
        /// </summary>
        public async Task AddClaimAsync(string userId, string type, string value, bool removeOthers)
        {
            var user = await _userManager.FindByIdAsync(userId);
            if (user == null) throw new U1ValidationException("Пользователь не найден");
            if (removeOthers)
            {
                var claims = await _userManager.GetClaimsAsync(user);
                var sameTypeClaims = claims.Where(x => x.Type == type).ToList();
                await _userManager.RemoveClaimsAsync(user, sameTypeClaims);
            }
            // A duplicate needs both type and value to match; the same type with a new value is
            // added alongside the existing ones.
            bool isDuplicate = (await _userManager.GetClaimsAsync(user)).Any(x => x.Value == value && x.Type == type);
            if (isDuplicate) return;
            await _userManager.AddClaimAsync(user, new Claim(type, value));
        }

        public async Task<List<string>> GetClaimValuesAsync(string userId, string type)
        {
            // An unknown user id throws here, so this never returns an empty list for a missing
            // user.
            var claims = await GetClaimsAsync(userId, type);
            return claims.Select(x => x.Value).ToList();
        }

        public async Task<List<Claim>> GetClaimsAsync(string userId, string type)
        {
            var user = await _userManager.FindByIdAsync(userId);
            if (user == null) throw new U1ValidationException("Пользователь не найден");
            var claims = await _userManager.GetClaimsAsync(user);
            // Filters by exact claim type only; a user with no claims of that type gets an empty
            // list.
            return claims.Where(x => x.Type == type).ToList();
        }

        public async Task RemoveClaimAsync(string userId, Claim claim)
        {
            var user = await _userManager.FindByIdAsync(userId);
            if (user == null) throw new U1ValidationException("Пользователь не найден");
            // The user is resolved first so an unknown id raises a validation exception instead of
            // reaching the user manager.
            await _userManager.RemoveClaimAsync(user, claim);
        }
    }
}
