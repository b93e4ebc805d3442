/*
 * Registration input where validation attributes require the names, login and both passwords but
 * leave email and phone optional; the sign-up method that takes it demands at least one of the
 * two.
 */
using System.ComponentModel.DataAnnotations;

namespace EVSANO.Security.Models
{
    public class RegistrationByEmailOrPhoneNumberModel
    {
        [Required]
        public string LastName { get; set; }
        [Required]
        public string FirstName { get; set; }
        public string Patronymic { get; set; }
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
        [Required]
        public string ConfirmPassword { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
    }
}
