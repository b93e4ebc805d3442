/*
 * Registration input that differs from the email-or-phone model only in marking Email as required,
 * so model validation rejects a request without an email before sign-up runs.
 */
using System.ComponentModel.DataAnnotations;

namespace EVSANO.Security.Models
{
    public class RegistrationModel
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
        [Required]
        public string Email { get; set; }
    }
}
