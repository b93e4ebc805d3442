/*
 * Persists a two-factor token for a user and a purpose; both UserId and Purpose carry [Key], and
 * UserId is never generated by the database, so code must assign it before saving.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVSANO.DataAccess.Interfaces;

namespace EVSANO.Security.Entities
{
    public class TwoFactorToken : IEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public virtual string UserId { get; set; }

        /// <summary>
        /// The token value itself, kept separate from the key columns so it can be replaced for the
        /// same user and purpose.
        /// </summary>
        public virtual string Token { get; set; }

        [Key]
        public virtual string Purpose { get; set; }

        /// <summary>
        ///     Дата и время создания.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        ///     Дата и время последнего изменения.
        /// </summary>
        public DateTime ChangedTime { get; set; }
    }
}
