using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;
using EVSANO.DataAccess.Interfaces;

namespace EVSANO.Security.Entities
{
    /// <summary>
    /// Identity user extended with personal names, audit timestamps and notification preferences;
    /// the key type is string to match IdentityUser.Id.
    /// </summary>
    public class ApplicationUser : IdentityUser, IEntity<string>
    {
        /// <summary>
        ///     Имя.
        /// </summary>
        public virtual string FirstName { get; set; }

        /// <summary>
        ///     Фамилия.
        /// </summary>
        public virtual string LastName { get; set; }

        /// <summary>
        ///     Отчество.
        /// </summary>
        public virtual string Patronymic { get; set; }

        /// <summary>
        ///     Отображаемое имя.
        /// </summary>
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// Not stored in the database. Falls back from DisplayName to FirstName to Email, treating
        /// empty strings like null; for example, with an empty DisplayName and FirstName "Anna" it
        /// yields "Anna".
        /// </summary>
        [NotMapped]
        public virtual string Display => !string.IsNullOrEmpty(DisplayName) ? DisplayName : !string.IsNullOrEmpty(FirstName) ? FirstName : Email;

        /// <summary>
        ///     Дата и время создания.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     Дата и время последнего изменения.
        /// </summary>
        public DateTime ChangedTime { get; set; }

        /// <summary>
        ///     Дата и время блокировки.
        /// </summary>
        public DateTime? BlockDate { get; set; }

        /// <summary>
        ///     Разрешение на уведомление по эл.почте.
        /// </summary>
        public virtual bool EmailNotificationAllowed { get; set; }

        /// <summary>
        ///     Разрешение на уведомление по смс.
        /// </summary>
        public virtual bool SmsNotificationAllowed { get; set; }
    }
}
