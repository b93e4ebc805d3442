/*
 * Gives each test its own container and in-memory SQLite database. xUnit creates one instance per
 * test, calls InitializeAsync before it and DisposeAsync after it. The setup goes through Wiring
 * with fixed JWT settings and a random signing key. All helpers resolve from one scope, and
 * SignUp, SignIn and ValidateAccessToken wrap the common calls.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using EVSANO.Security.Entities;
using EVSANO.Security.Example;
using EVSANO.Security.Interfaces;
using EVSANO.Security.Models;

namespace EVSANO.Security.Tests
{
    /// <summary>
    /// Joins the library as the example does, on a private in-memory SQLite database per test.
    /// </summary>
    public abstract class SecurityTestBase : IAsyncLifetime
    {
        /// <summary>
        /// A password that passes the sign-up rules; "abc" elsewhere shows they require a digit and
        /// a minimum length.
        /// </summary>
        protected const string Password = "Passw0rd!";
        /// <summary>
        /// A new key for each test instance. ValidateAccessToken checks signatures with this same
        /// key.
        /// </summary>
        protected readonly SymmetricSecurityKey SigningKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
        /// <summary>
        /// A named shared-cache memory database lives only while a connection to it stays open, so
        /// this one is held open for the whole test. The GUID gives each test its own database.
        /// </summary>
        private readonly SqliteConnection _keepAlive = new SqliteConnection($"Data Source={Guid.NewGuid():N};Mode=Memory;Cache=Shared");
        private ServiceProvider _serviceProvider;
        private IServiceScope _scope;

        /// <summary>
        /// Every helper resolves from this one scope, so within a test the services, the
        /// UserManager and a directly resolved SecurityDbContext share one context.
        /// </summary>
        protected IServiceProvider Services => _scope.ServiceProvider;
        protected IAccountService Accounts => Services.GetRequiredService<IAccountService>();
        protected IPasswordResetService PasswordReset => Services.GetRequiredService<IPasswordResetService>();
        protected UserManager<ApplicationUser> Users => Services.GetRequiredService<UserManager<ApplicationUser>>();

        public async Task InitializeAsync()
        {
            // The connection must be open before BuildAsync. Otherwise the schema that
            // EnsureCreated writes could vanish when EF closes its connection.
            _keepAlive.Open();
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["JwtIssuerOptions:Issuer"] = "issuer",
                ["JwtIssuerOptions:Audience"] = "audience",
                ["JwtIssuerOptions:ValidFor"] = "30"
            }).Build();
            _serviceProvider = await Wiring.BuildAsync(configuration, _keepAlive.ConnectionString, SigningKey);
            _scope = _serviceProvider.CreateScope();
        }

        public async Task DisposeAsync()
        {
            // The keep-alive connection is closed last; closing it drops the database.
            _scope.Dispose();
            await _serviceProvider.DisposeAsync();
            _keepAlive.Dispose();
        }

        /// <summary>
        /// E-mail and phone default to null and are left unset. The fixed first name "Анна" is what
        /// the Display test expects.
        /// </summary>
        protected Task<U1JsonWebToken> SignUp(string login, string email = null, string phone = null)
        {
            return Accounts.SignUpAsync(new RegistrationModel
            {
                LastName = "Иванова",
                FirstName = "Анна",
                UserName = login,
                Email = email,
                PhoneNumber = phone,
                Password = Password,
                ConfirmPassword = Password
            });
        }

        protected Task<U1JsonWebToken> SignIn(string userName, string password = Password)
        {
            return Accounts.SignInAsync(new CredentialsModel { UserName = userName, Password = password });
        }

        protected ClaimsPrincipal ValidateAccessToken(string accessToken)
        {
            // Lifetime is also checked by default. MapInboundClaims = false keeps the JWT names
            // "sub", "id" and "roles" instead of mapping them to long claim type URIs.
            var parameters = new TokenValidationParameters { ValidIssuer = "issuer", ValidAudience = "audience", IssuerSigningKey = SigningKey };
            return new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(accessToken, parameters, out _);
        }
    }
}
