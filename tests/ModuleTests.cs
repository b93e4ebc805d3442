/*
 * Checks what Module.RegisterDefaultDependencies puts in the container and how it binds
 * JwtIssuerOptions. It also checks that the base roles exist in the role store after Wiring and
 * have matching descriptions.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using EVSANO.Security.Interfaces;
using EVSANO.Security.Services;
using EVSANO.Security.Services.Jwt;

namespace EVSANO.Security.Tests
{
    public class ModuleTests : SecurityTestBase
    {
        [Fact]
        public void RegisterDefaultDependencies_RegistersServicesAndReadsOptions()
        {
            Assert.IsType<DefaultJwtFactory>(Services.GetRequiredService<IJwtFactory>());
            Assert.IsType<DefaultAccountService>(Accounts);
            Assert.IsType<PasswordResetService>(PasswordReset);
            var options = Services.GetRequiredService<IOptions<JwtIssuerOptions>>().Value;
            // These values come from the "JwtIssuerOptions" section set by the base class. The
            // "30" there is read as minutes.
            Assert.Equal("issuer", options.Issuer);
            Assert.Equal("audience", options.Audience);
            Assert.Equal(TimeSpan.FromMinutes(30), options.ValidFor);
            Assert.Equal(SecurityAlgorithms.HmacSha256, options.SigningCredentials.Algorithm);
            // The credentials use HMAC-SHA256 over the exact key instance passed in.
            Assert.Same(SigningKey, options.SigningCredentials.Key);
        }

        [Fact]
        public void ValidFor_DefaultsTo120MinutesWhenAbsent()
        {
            // This uses a bare collection with empty configuration, so the default ValidFor of 120
            // minutes can be seen without Identity or a database.
            var services = new ServiceCollection();
            Module.RegisterDefaultDependencies(services, new ConfigurationBuilder().Build(), SigningKey);
            var options = services.BuildServiceProvider().GetRequiredService<IOptions<JwtIssuerOptions>>().Value;
            Assert.Equal(TimeSpan.FromMinutes(120), options.ValidFor);
        }

        [Fact]
        public async Task BaseRoles_AreInTheRoleStoreAndDescribed()
        {
            var baseRoles = new BaseRoles();
            var roleManager = Services.GetRequiredService<RoleManager<IdentityRole>>();
            foreach (var role in baseRoles.GetAllRoles())
            {
                Assert.True(await roleManager.RoleExistsAsync(role));
            }
            // Assert.Equal compares sequences element by element, so the description keys must
            // list the same roles in the same order.
            Assert.Equal(baseRoles.GetAllRoles(), baseRoles.GetRolesDescriptions().Keys);
        }
    }
}
