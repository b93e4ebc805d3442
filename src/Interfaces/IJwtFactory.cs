/*
 * Builds a U1JsonWebToken from a RefreshToken entity.
 */
using System.Threading.Tasks;
using EVSANO.Security.Entities;
using EVSANO.Security.Models;

namespace EVSANO.Security.Interfaces
{
    public interface IJwtFactory
    {
        Task<U1JsonWebToken> GenerateJwt(RefreshToken refreshToken);
    }
}
