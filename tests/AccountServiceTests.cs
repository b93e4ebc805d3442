/*
 * Drives IAccountService end to end, with each test on a fresh database from SecurityTestBase. The
 * tests cover sign-up in both forms, sign-in by login, e-mail or phone, issuing, refreshing and
 * revoking refresh tokens, user lookup, and claims. Input failures are expected as
 * U1ValidationException with Russian messages. Refresh failures are expected as
 * UnauthorizedAccessException.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using EVSANO.Core.Exceptions;
using EVSANO.Security.Data;
using EVSANO.Security.Models;

namespace EVSANO.Security.Tests
{
    public class AccountServiceTests : SecurityTestBase
    {
        [Fact]
        public async Task SignUp_ReturnsSignedTokenWithUserRole()
        {
            var jwt = await SignUp("anna", "anna@example.com");

            Assert.Equal((await Users.FindByNameAsync("anna")).Id, jwt.Id);
            Assert.Equal(BaseRoles.User, jwt.Roles);
            // The base configuration sets ValidFor to 30 minutes, and Expires counts seconds: 30 ×
            // 60 = 1800.
            Assert.Equal(30 * 60, jwt.Expires);
            Assert.False(string.IsNullOrEmpty(jwt.RefreshToken));
            // The short claim names work because ValidateAccessToken turns off inbound claim
            // mapping. The "sub" claim carries the login.
            var principal = ValidateAccessToken(jwt.AccessToken);
            Assert.Equal(jwt.Id, principal.FindFirstValue("id"));
            Assert.Equal(BaseRoles.User, principal.FindFirstValue("roles"));
            Assert.Equal("anna", principal.FindFirstValue("sub"));
        }

        [Fact]
        public async Task SignUp_RefusesTakenLoginEmailOrPhone()
        {
            await SignUp("anna", "anna@example.com", "+79990001122");

            // Each conflict has its own message, naming the login, the e-mail or the phone number.
            var byLogin = await Assert.ThrowsAsync<U1ValidationException>(() => SignUp("anna", "other@example.com"));
            Assert.Contains("логином", byLogin.Message);
            var byEmail = await Assert.ThrowsAsync<U1ValidationException>(() => SignUp("boris", "anna@example.com"));
            Assert.Contains("электронной почтой", byEmail.Message);
            // The phone number with surrounding spaces still conflicts, so it is trimmed before
            // the comparison.
            var byPhone = await Assert.ThrowsAsync<U1ValidationException>(() => SignUp("boris", "boris@example.com", " +79990001122 "));
            Assert.Contains("телефонным номером", byPhone.Message);
        }

        [Fact]
        public async Task SignUp_WeakPasswordIsReportedInRussian()
        {
            // No names are given here. One exception is expected to carry both the length message
            // and the digit message, so all password errors are reported together.
            var error = await Assert.ThrowsAsync<U1ValidationException>(() => Accounts.SignUpAsync(new RegistrationModel
            {
                UserName = "anna",
                Email = "anna@example.com",
                Password = "abc",
                ConfirmPassword = "abc"
            }));

            Assert.Contains("Пароль должен быть более 6 символов.", error.Message);
            Assert.Contains("Пароль должны содержать хотя бы одну цифру.", error.Message);
        }

        [Fact]
        public async Task SignUpByEmailOrPhone_CreatesPhoneOnlyUser()
        {
            // With only a phone number, the user is created and Email stays null.
            var jwt = await Accounts.SignUpAsync(new RegistrationByEmailOrPhoneNumberModel
            {
                UserName = "anna",
                PhoneNumber = "+79990001122",
                Password = Password,
                ConfirmPassword = Password
            });

            Assert.Equal(BaseRoles.User, jwt.Roles);
            var user = await Accounts.FindById(jwt.Id);
            Assert.Equal("+79990001122", user.PhoneNumber);
            Assert.Null(user.Email);
        }

        [Fact]
        public async Task SignUpByEmailOrPhone_RefusesNeitherEmailNorPhone()
        {
            // An e-mail of whitespace counts as absent. The call must fail before any user is
            // stored, as the check below shows.
            await Assert.ThrowsAsync<U1ValidationException>(() => Accounts.SignUpAsync(new RegistrationByEmailOrPhoneNumberModel
            {
                UserName = "anna",
                Email = " ",
                Password = Password,
                ConfirmPassword = Password
            }));
            Assert.Null(await Users.FindByNameAsync("anna"));
        }

        [Fact]
        public async Task SignIn_ByLoginEmailOrPhone()
        {
            var jwt = await SignUp("anna", "anna@example.com", "+79990001122");

            // All three identifiers reach the same user, including a phone number with spaces.
            // While the sign-up refresh token is not revoked, sign-in returns that same token.
            foreach (var userName in new[] { "anna", "anna@example.com", " +79990001122 " })
            {
                var signedIn = await SignIn(userName);
                Assert.Equal(jwt.Id, signedIn.Id);
                Assert.Equal(jwt.RefreshToken, signedIn.RefreshToken);
            }
        }

        [Fact]
        public async Task SignIn_EmptyFieldGivesNullAndFailuresHaveTheirOwnMessages()
        {
            await SignUp("anna", "anna@example.com");

            // An empty password or login gives null instead of an exception. An unknown user and a
            // wrong password each give their own message.
            Assert.Null(await SignIn("anna", ""));
            Assert.Null(await SignIn("", Password));
            var unknown = await Assert.ThrowsAsync<U1ValidationException>(() => SignIn("boris"));
            Assert.Equal("Пользователь не найден", unknown.Message);
            var wrongPassword = await Assert.ThrowsAsync<U1ValidationException>(() => SignIn("anna", "Wr0ngPassword!"));
            Assert.Equal("Неверный логин или пароль", wrongPassword.Message);
        }

        [Fact]
        public async Task Refresh_IssuesNewAccessTokenWithSameRefreshToken()
        {
            var jwt = await SignUp("anna", "anna@example.com");

            var refreshed = await Accounts.RefreshAccessTokenAsync(jwt.RefreshToken);

            // Refresh keeps the refresh token, issues a different access token string, and keeps
            // the same user id in it.
            Assert.Equal(jwt.RefreshToken, refreshed.RefreshToken);
            Assert.NotEqual(jwt.AccessToken, refreshed.AccessToken);
            Assert.Equal(jwt.Id, ValidateAccessToken(refreshed.AccessToken).FindFirstValue("id"));
        }

        [Fact]
        public async Task Refresh_UnknownOrRevokedTokenIsUnauthorized()
        {
            var jwt = await SignUp("anna", "anna@example.com");

            // Three cases must be refused: a token that was never issued, a revoked token, and the
            // token of a user who has since been deleted.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Accounts.RefreshAccessTokenAsync("unknown"));
            await Accounts.RevokeRefreshToken(jwt.RefreshToken);
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Accounts.RefreshAccessTokenAsync(jwt.RefreshToken));
            var deleted = await SignUp("boris", "boris@example.com");
            await Users.DeleteAsync(await Users.FindByIdAsync(deleted.Id));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Accounts.RefreshAccessTokenAsync(deleted.RefreshToken));
        }

        [Fact]
        public async Task Revoke_KeepsRowRevokedAndNextSignInIssuesNewToken()
        {
            var jwt = await SignUp("anna", "anna@example.com");

            // Revoking an unknown token does not throw.
            await Accounts.RevokeRefreshToken("unknown");
            await Accounts.RevokeRefreshToken(jwt.RefreshToken);
            // AsNoTracking reads the stored row, not an entity the scope's context may already
            // hold. Single shows there is one row for the user after revocation.
            var row = Services.GetRequiredService<SecurityDbContext>().RefreshTokens.AsNoTracking().Single(x => x.UserId == jwt.Id);
            Assert.True(row.Revoked);
            Assert.Equal(jwt.RefreshToken, row.Token);

            // After revocation, sign-in issues a new refresh token. The overload that takes a user
            // then revokes that user's current token.
            var signedIn = await SignIn("anna");
            Assert.NotEqual(jwt.RefreshToken, signedIn.RefreshToken);
            await Accounts.RevokeRefreshToken(await Accounts.FindById(jwt.Id));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Accounts.RefreshAccessTokenAsync(signedIn.RefreshToken));
        }

        [Fact]
        public async Task FindById_ReturnsUserWhoseDisplayFallsBack()
        {
            var jwt = await SignUp("anna", "anna@example.com");

            var user = await Accounts.FindById(jwt.Id);

            // Display uses FirstName first, falls back to the e-mail when FirstName is empty, and
            // DisplayName overrides both. It is computed on the object, so no save is needed.
            Assert.Equal("Анна", user.Display);
            user.FirstName = "";
            Assert.Equal("anna@example.com", user.Display);
            user.DisplayName = "Аня";
            Assert.Equal("Аня", user.Display);
        }

        [Fact]
        public async Task Claims_AddWithoutDuplicatesThenReplaceAndRemove()
        {
            var id = (await SignUp("anna", "anna@example.com")).Id;
            await Accounts.AddClaimAsync(id, "lang", "ru", false);
            await Accounts.AddClaimAsync(id, "city", "Moscow", false);
            // An existing type and value pair is not added twice, while new values of the same
            // type add up. The order is not fixed, hence the sort.
            await Accounts.AddClaimAsync(id, "city", "Kazan", false);
            await Accounts.AddClaimAsync(id, "city", "Kazan", false);
            Assert.Equal(new[] { "Kazan", "Moscow" }, (await Accounts.GetClaimValuesAsync(id, "city")).OrderBy(x => x));

            // With true, every "city" value is replaced by the new one, and claims of other types
            // stay.
            await Accounts.AddClaimAsync(id, "city", "Omsk", true);
            Assert.Equal(new[] { "Omsk" }, await Accounts.GetClaimValuesAsync(id, "city"));
            Assert.Equal(new[] { "ru" }, await Accounts.GetClaimValuesAsync(id, "lang"));

            // Removing the last value of a type leaves GetClaimsAsync empty.
            await Accounts.RemoveClaimAsync(id, new Claim("city", "Omsk"));
            Assert.Empty(await Accounts.GetClaimsAsync(id, "city"));
        }

        [Fact]
        public async Task Claims_UnknownUserIsRefused()
        {
            // Add, get and remove all refuse an unknown user id with a validation error.
            await Assert.ThrowsAsync<U1ValidationException>(() => Accounts.AddClaimAsync("missing", "city", "Omsk", false));
            await Assert.ThrowsAsync<U1ValidationException>(() => Accounts.GetClaimsAsync("missing", "city"));
            await Assert.ThrowsAsync<U1ValidationException>(() => Accounts.RemoveClaimAsync("missing", new Claim("city", "Omsk")));
        }
    }
}
