/*
 * Exercises IPasswordResetService on a fresh database per test: reset by e-mail token, reset by
 * phone code, refused tokens, and changes by user id and by e-mail or phone. Each success is
 * proven by signing in with NewPassword. Each failure is checked by its exact message.
 */
using System.Threading.Tasks;
using Xunit;
using EVSANO.Core.Exceptions;

namespace EVSANO.Security.Tests
{
    public class PasswordResetServiceTests : SecurityTestBase
    {
        private const string NewPassword = "NewPassw0rd!";

        [Fact]
        public async Task ResetPassword_ByEmailTokenSetsNewPassword()
        {
            await SignUp("anna", "anna@example.com");

            // The e-mail token is passed back unchanged to complete the reset.
            var token = await PasswordReset.GeneratePasswordResetToken("anna@example.com");
            await PasswordReset.ResetPassword("anna@example.com", token, NewPassword);

            Assert.NotNull(await SignIn("anna", NewPassword));
        }

        [Fact]
        public async Task ResetPasswordByPhoneNumber_SetsNewPasswordAndConfirmsPhone()
        {
            // This user has no e-mail, so the reset can only go through the phone number.
            var jwt = await SignUp("anna", null, "+79990001122");

            var code = await PasswordReset.GeneratePasswordResetTokenByPhoneNumber("+79990001122");
            await PasswordReset.ResetPasswordByPhoneNumber("+79990001122", code, NewPassword);

            Assert.NotNull(await SignIn("anna", NewPassword));
            // A successful phone reset also marks the phone number as confirmed.
            Assert.True((await Users.FindByIdAsync(jwt.Id)).PhoneNumberConfirmed);
        }

        [Fact]
        public async Task ResetPassword_WrongTokenOrCodeIsRefused()
        {
            await SignUp("anna", "anna@example.com", "+79990001122");

            // The e-mail path and the phone path report a wrong token with different messages.
            var byEmail = await Assert.ThrowsAsync<U1ValidationException>(() => PasswordReset.ResetPassword("anna@example.com", "wrong", NewPassword));
            Assert.Equal("Ошибка при смене пароля", byEmail.Message);
            var byPhone = await Assert.ThrowsAsync<U1ValidationException>(() => PasswordReset.ResetPasswordByPhoneNumber("+79990001122", "wrong", NewPassword));
            Assert.Equal("Неверный токен для смены пароля", byPhone.Message);
            // A failed phone reset leaves the phone unconfirmed and the old password still
            // working.
            Assert.False((await Users.FindByNameAsync("anna")).PhoneNumberConfirmed);
            Assert.NotNull(await SignIn("anna"));
        }

        [Fact]
        public async Task ChangePasswordByUserId_WrongCurrentPasswordHasItsOwnMessage()
        {
            var jwt = await SignUp("anna", "anna@example.com");

            // A wrong current password has its own message. The same call with the right password
            // then succeeds.
            var error = await Assert.ThrowsAsync<U1ValidationException>(() => PasswordReset.ChangePasswordByUserId(jwt.Id, "Wr0ngPassword!", NewPassword));
            Assert.Equal("Текущий пароль введен неверно", error.Message);
            await PasswordReset.ChangePasswordByUserId(jwt.Id, Password, NewPassword);
            Assert.NotNull(await SignIn("anna", NewPassword));
        }

        [Fact]
        public async Task ChangePasswordByEmailOrPhoneNumber_FindsUserByPhone()
        {
            await SignUp("anna", "anna@example.com", "+79990001122");

            // The identifier given is a phone number, so the user is found by phone and not by
            // e-mail.
            await PasswordReset.ChangePasswordByEmailOrPhoneNumber("+79990001122", Password, NewPassword);

            Assert.NotNull(await SignIn("anna", NewPassword));
        }
    }
}
