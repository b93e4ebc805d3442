/*
 * Declares password operations: reset-token generation and resetting, each by email or phone
 * number, plus changing a password with the current one.
 */
using System.Threading.Tasks;

namespace EVSANO.Security.Interfaces
{
    public interface IPasswordResetService
    {
        Task<string> GeneratePasswordResetToken(string email);

        /// <summary>
        /// Phone-number counterpart of GeneratePasswordResetToken; its token goes to
        /// ResetPasswordByPhoneNumber.
        /// </summary>
        Task<string> GeneratePasswordResetTokenByPhoneNumber(string phoneNumber);

        Task ResetPassword(string email, string token, string newPassword);

        Task ResetPasswordByPhoneNumber(string phoneNumber, string token, string newPassword);

        Task ChangePasswordByUserId(string userId, string currentPassword, string newPassword);

        /// <summary>
        /// A single string is accepted that may hold either an email or a phone number.
        /// </summary>
        Task ChangePasswordByEmailOrPhoneNumber(string emailOrPhoneNumber, string currentPassword, string newPassword);
    }
}
