/*
 * EF Core model with the Identity tables for ApplicationUser, plus sets for refresh tokens and
 * two-factor tokens.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using EVSANO.Security.Entities;

namespace EVSANO.Security.Data
{
    /// <summary>
    /// Identity tables plus the refresh and two-factor token rows.
    /// </summary>
    public class SecurityDbContext : IdentityDbContext<ApplicationUser>
    {
        public SecurityDbContext(DbContextOptions<SecurityDbContext> options) : base(options)
        {
        }

        public DbSet<RefreshToken> RefreshTokens { get; set; }

        public DbSet<TwoFactorToken> TwoFactorTokens { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // This must run first: it configures the Identity keys and relations, and without them
            // the model cannot be built.
            base.OnModelCreating(builder);
            // The composite key allows one two-factor row per user and purpose; a second row with
            // the same pair conflicts.
            builder.Entity<TwoFactorToken>().HasKey(x => new { x.UserId, x.Purpose });
        }
    }
}
