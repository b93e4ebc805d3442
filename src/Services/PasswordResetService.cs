/*
 * Handles password reset and password change through the Identity user manager, raising a
 * validation exception for any failure. The email flow hands out Identity's password-reset token
 * and later passes it straight to ResetPasswordAsync. The phone flow issues a code from the
 * default phone token provider under its own purpose. On reset it verifies that code, mints a
 * fresh reset token internally, uses it at once, and then marks the phone as confirmed. A token
 * only works with the reset method of its own flow, and phone lookups fall back to the user name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using EVSANO.Core.Exceptions;
using EVSANO.Security.Entities;
using EVSANO.Security.Extensions;
using EVSANO.Security.Interfaces;

namespace EVSANO.Security.Services
{
    public class PasswordResetService : IPasswordResetService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        /// <summary>
        /// This purpose ties the code made in GeneratePasswordResetTokenByPhoneNumber to its check
        /// in ResetPasswordByPhoneNumber; changing it invalidates codes already sent.
        /// </summary>
        private const string resetPasswordPurpose = "ResetPasswordPurpose";

        public PasswordResetService(UserManager<ApplicationUser> userManager)
        {
            _userManager = userManager;
        }

        /// <summary>
        /// Returns the raw token; delivering it to the user is up to the caller.
        /// </summary>
        public async Task<string> GeneratePasswordResetToken(string email)
        {
            
            var user = await _userManager.FindByEmailAsync(email);
            if (user == null)
            {
                throw new U1ValidationException("Пользователь не найден");
            }
            var token = await _userManager.GeneratePasswordResetTokenAsync(user);
            return token;
        }
        public async Task<string> GeneratePasswordResetTokenByPhoneNumber(string phoneNumber)
        {

            // Phone number is tried first, then user name, so an account whose login is its phone
            // number is still found.
            var user = await _userManager.FindByPhoneNumber(phoneNumber) ?? await _userManager.FindByNameAsync(phoneNumber);
            if (user == null)
            {
                throw new U1ValidationException("Пользователь не найден");
            }
            // A code from the phone provider is time-limited and tied to the user's security
            // stamp, so a password change before use makes it fail verification.
            var token = await _userManager.GenerateUserTokenAsync(user, TokenOptions.DefaultPhoneProvider, resetPasswordPurpose);
            return token;
        }
        public async Task ResetPassword(string email, string token, string newPassword)
        {
            var user = await _userManager.FindByEmailAsync(email);
            if (user == null)
            {
                throw new U1ValidationException("Пользователь не найден");
            }
            // The token must come from GeneratePasswordResetToken for this same user; any other
            // token makes the result fail.
            var result = await _userManager.ResetPasswordAsync(user, token, newPassword);
            if (!result.Succeeded)
            {
                throw new U1ValidationException("Ошибка при смене пароля");
            }
        }

        public async Task ResetPasswordByPhoneNumber(string phoneNumber, string token, string newPassword)
        {
            var user = await _userManager.FindByPhoneNumber(phoneNumber) ?? await _userManager.FindByNameAsync(phoneNumber);
            if (user == null)
            {
                throw new U1ValidationException("Пользователь не найден");
            }
            // Verification uses the same provider and purpose as generation; a code from the email
            // flow fails here.
            var tokenVerified = await _userManager.VerifyUserTokenAsync(user, TokenOptions.DefaultPhoneProvider, resetPasswordPurpose, token);
            if (!tokenVerified)
            {
                throw new U1ValidationException("Неверный токен для смены пароля");
            }
            // ResetPasswordAsync only accepts tokens from the password-reset provider, so the
            // verified phone code cannot be passed to it and a new reset token is minted and
            // consumed at once.
            var newToken = await _userManager.GeneratePasswordResetTokenAsync(user);
            var result = await _userManager.ResetPasswordAsync(user, newToken, newPassword);
            if (!result.Succeeded)
            {
                throw new U1ValidationException("Ошибка при смене пароля");
            }
            // Reached only on success, so this always sets true: a successful reset by SMS code
            // also counts as confirming the phone number.
            user.PhoneNumberConfirmed = result.Succeeded;//подтверждение номера
            // Persists the confirmation flag as a separate update after the password change has
            // been saved.
            await _userManager.UpdateAsync(user);
        }
        public async Task ChangePasswordByUserId(string userId, string currentPassword, string newPassword)
        {
            var user = await _userManager.FindByIdAsync(userId);
            if (user == null)
            {
                throw new U1ValidationException("Пользователь не найден");
            }
            var result = await _userManager.ChangePasswordAsync(user, currentPassword, newPassword);
            if (!result.Succeeded)
            {
                // "PasswordMismatch" is Identity's error code for a wrong current password; other
                // failures, such as password-policy errors, get the generic message.
                if (result.Errors.Any(s => s.Code == "PasswordMismatch")) //неправильный текущий пароль
                {
                    throw new U1ValidationException("Текущий пароль введен неверно");
                }
                throw new U1ValidationException("Ошибка при смене пароля");
            }
        }
        public async Task ChangePasswordByEmailOrPhoneNumber(string emailOrPhoneNumber, string currentPassword, string newPassword)
        {
            // Lookup order is email, then phone, then user name, and the first match wins, so a
            // value matching one user's email and another's phone picks the email owner.
            var user = await _userManager.FindByEmailAsync(emailOrPhoneNumber) ?? 
                await _userManager.FindByPhoneNumber(emailOrPhoneNumber) ?? 
                await _userManager.FindByNameAsync(emailOrPhoneNumber);
            if (user == null)
            {
                throw new U1ValidationException("Пользователь не найден");
            }
            var result = await _userManager.ChangePasswordAsync(user, currentPassword, newPassword);
            // Unlike ChangePasswordByUserId, a wrong current password is not told apart from other
            // failures here.
            if (!result.Succeeded)
            {
                throw new U1ValidationException("Ошибка при смене пароля");
            }
        }
    }
}
