/*
 * Defines the two built-in role codes and virtual methods that list them and map each to a display
 * name, so a subclass can add roles by overriding both.
 */
using System.Collections.Generic;

namespace EVSANO.Security
{
    public class BaseRoles
    {
        public const string Admin = "ADMIN";
        public const string User = "USER";
        public virtual List<string> GetAllRoles()
        {
            return new List<string>
            {
                Admin,
                User
            };
        }
        public virtual Dictionary<string, string> GetRolesDescriptions()
        {
            return new Dictionary<string, string>
            {
                {Admin, "Администратор"},
                {User, "Пользователь"},
            };
        }
    }
}
