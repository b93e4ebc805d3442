/*
 * Adds a user lookup by phone number to Identity's UserManager, querying its Users set directly.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVSANO.Security.Extensions
{
    public static class UserManagerExtensions
    {
        public static async Task<TUser> FindByPhoneNumber<TUser>(this UserManager<TUser> manager, string phoneNumber)
            where TUser : IdentityUser
        {
            // Spaces around either number are ignored when comparing; the first matching user is
            // returned, or null when none matches.
            return await manager.Users.FirstOrDefaultAsync(x => x.PhoneNumber.Trim() == phoneNumber.Trim());
        }
    }
}
