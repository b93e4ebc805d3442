/*
 * Supplies the IdentityError objects that Identity's validators and UserManager report, overriding
 * the base describer so most messages come out in Russian. Each override keeps the same Code
 * string as the base method, so code that branches on Code keeps working and only Description
 * changes. Messages with parameters build their text by interpolation, inserting the given user
 * name, email, role or length as received.
 */
using Microsoft.AspNetCore.Identity;

namespace EVSANO.Security.IdentityErrorDescribers
{
    public class CustomIdentityErrorDescriber : IdentityErrorDescriber
    {
        /// <summary>
        /// The fallback error when no more specific description applies.
        /// </summary>
        public override IdentityError DefaultError() => new IdentityError {Code = "DefaultError", Description = "Произошла неизвестная ошибка."};

        /// <summary>
        /// The only override whose Description stays in English; its Code is unchanged.
        /// </summary>
        public override IdentityError ConcurrencyFailure()
            => new IdentityError {Code = "ConcurrencyFailure", Description = "Optimistic concurrency failure, object has been modified."};

        public override IdentityError PasswordMismatch() => new IdentityError {Code = "PasswordMismatch", Description = "Неверный пароль."};

        public override IdentityError InvalidToken() => new IdentityError {Code = "InvalidToken", Description = "Неверный токен."};

        public override IdentityError LoginAlreadyAssociated()
            => new IdentityError {Code = "LoginAlreadyAssociated", Description = "Пользователь с данным логином уже существует."};

        /// <summary>
        /// The user name is placed into the message as given, in single quotes; for example
        /// InvalidUserName("a b") gives a message containing 'a b'.
        /// </summary>
        public override IdentityError InvalidUserName(string userName)
            => new IdentityError {Code = "InvalidUserName", Description = $"Логин '{userName}' неверный, может содержать только цифры или буквы."};

        /// <summary>
        /// The rejected address is echoed back in quotes so the user can see what to correct.
        /// </summary>
        public override IdentityError InvalidEmail(string email)
            => new IdentityError {Code = "InvalidEmail", Description = $"Вы ввели некорректный адрес почты: '{email}'. Исправьте, пожалуйста."};

        /// <summary>
        /// Raised when another account already holds the name; the taken name appears in the text.
        /// </summary>
        public override IdentityError DuplicateUserName(string userName)
            => new IdentityError {Code = "DuplicateUserName", Description = $"Логин '{userName}' уже занят. Придумайте, пожалуйста, другой."};

        /// <summary>
        /// Same pattern as DuplicateUserName, but for the email address.
        /// </summary>
        public override IdentityError DuplicateEmail(string email)
            => new IdentityError {Code = "DuplicateEmail", Description = $"Email '{email}' уже занят. Используйте, пожалуйста, другой."};

        public override IdentityError InvalidRoleName(string role) => new IdentityError {Code = "InvalidRoleName", Description = $"Имя роли '{role}' неверное."};

        /// <summary>
        /// Reports a role name that already exists, quoting it.
        /// </summary>
        public override IdentityError DuplicateRoleName(string role)
            => new IdentityError {Code = "DuplicateRoleName", Description = $"Имя роли '{role}' уже существует."};

        public override IdentityError UserAlreadyHasPassword()
            => new IdentityError {Code = "UserAlreadyHasPassword", Description = "У пользователя пароль уже есть."};

        /// <summary>
        /// Reported when a lockout call is made for a user whose lockout is switched off.
        /// </summary>
        public override IdentityError UserLockoutNotEnabled()
            => new IdentityError {Code = "UserLockoutNotEnabled", Description = "Блокировка не включена для этого пользователя."};

        /// <summary>
        /// The role name is quoted in the message, as in UserNotInRole below.
        /// </summary>
        public override IdentityError UserAlreadyInRole(string role)
            => new IdentityError {Code = "UserAlreadyInRole", Description = $"У пользователя уже есть роль '{role}'."};

        public override IdentityError UserNotInRole(string role)
            => new IdentityError {Code = "UserNotInRole", Description = $"У пользователя нет роли '{role}'."};

        /// <summary>
        /// The length argument is written into the text unchanged: PasswordTooShort(6) yields
        /// "Пароль должен быть более 6 символов."
        /// </summary>
        public override IdentityError PasswordTooShort(int length)
            => new IdentityError {Code = "PasswordTooShort", Description = $"Пароль должен быть более {length} символов."};

        /// <summary>
        /// The four password-composition errors below each report one missing character class, so a
        /// weak password may produce several of them together.
        /// </summary>
        public override IdentityError PasswordRequiresNonAlphanumeric()
            => new IdentityError {Code = "PasswordRequiresNonAlphanumeric", Description = "Пароль должны содержать хотя бы один не буквенно-цифровой символ."};

        public override IdentityError PasswordRequiresDigit()
            => new IdentityError {Code = "PasswordRequiresDigit", Description = "Пароль должны содержать хотя бы одну цифру."};

        public override IdentityError PasswordRequiresLower()
            => new IdentityError {Code = "PasswordRequiresLower", Description = "Пароль должны содержать хотя бы одну строчную букву."};

        /// <summary>
        /// Reports a password with no uppercase letter.
        /// </summary>
        public override IdentityError PasswordRequiresUpper()
            => new IdentityError {Code = "PasswordRequiresUpper", Description = "Пароль должны иметь хотя бы одну заглавную букву."};
    }
}
