/*
 * Wires the security services into dependency injection and binds the token-issuing options from
 * configuration. The default entry point registers the stock JWT factory and account service. The
 * generic one lets a caller swap either implementation while keeping password reset fixed. The
 * options are filled when first resolved, from a configuration section named after
 * JwtIssuerOptions plus the signing key passed in.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System;
using EVSANO.Security.Interfaces;
using EVSANO.Security.Services;
using EVSANO.Security.Services.Jwt;

namespace EVSANO.Security
{
    public static class Module
    {
        public static void RegisterDefaultDependencies(IServiceCollection services, IConfiguration configuration, SymmetricSecurityKey signingKey)
        {
            RegisterDependencies<DefaultJwtFactory, DefaultAccountService>(services, configuration, signingKey);
        }
        public static void RegisterDependencies<TJwtFactory, TAccountService>(IServiceCollection services,
            IConfiguration configuration,
            SymmetricSecurityKey signingKey)
            where TJwtFactory : class, IJwtFactory
            where TAccountService : class, IAccountService
        {
            services.AddTransient<IJwtFactory, TJwtFactory>();
            services.AddTransient<IAccountService, TAccountService>();
            services.AddTransient<IPasswordResetService, PasswordResetService>();

            var jwtAppSettingOptions = configuration.GetSection(nameof(JwtIssuerOptions));

            services.Configure<JwtIssuerOptions>(options =>
            {
                options.Issuer = jwtAppSettingOptions.GetValue<string>(nameof(JwtIssuerOptions.Issuer));
                options.Audience = jwtAppSettingOptions.GetValue<string>(nameof(JwtIssuerOptions.Audience));
                // ValidFor is read in minutes and is 120 when the key is missing; a configured 0
                // or negative value later fails the factory's positive-duration check.
                options.ValidFor = TimeSpan.FromMinutes(jwtAppSettingOptions.GetValue<int>(nameof(JwtIssuerOptions.ValidFor),120));
                options.SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256);
            });
        }
    }
}
