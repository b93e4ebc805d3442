/*
 * Builds the service container the library runs on: SQLite through EF Core, Identity on the same
 * context with the custom error describer, IDataStore over that context, and then the library's
 * own registrations. Before returning, it creates the schema and seeds any base roles not yet
 * present, inside a short-lived scope. The caller owns the returned provider and must dispose it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using EVSANO.DataAccess;
using EVSANO.DataAccess.Interfaces;
using EVSANO.Security.Data;
using EVSANO.Security.Entities;
using EVSANO.Security.IdentityErrorDescribers;

namespace EVSANO.Security.Example
{
    /// <summary>
    /// The caller's part: Identity on the SQLite schema, the data store, the library's services,
    /// the database and the base roles.
    /// </summary>
    public static class Wiring
    {
        public static async Task<ServiceProvider> BuildAsync(IConfiguration configuration, string connectionString, SymmetricSecurityKey signingKey)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddDbContext<SecurityDbContext>(options => options.UseSqlite(connectionString));
            services.AddIdentity<ApplicationUser, IdentityRole>()
                .AddEntityFrameworkStores<SecurityDbContext>()
                .AddDefaultTokenProviders()
                .AddErrorDescriber<CustomIdentityErrorDescriber>();
            // The data store takes the scoped SecurityDbContext, so within one scope it shares a
            // single context with the Identity stores.
            services.AddScoped<IDataStore>(provider => new EfDataStore(provider.GetRequiredService<SecurityDbContext>()));
            // This registers the library's services and binds JwtIssuerOptions from the
            // configuration, using the given signing key.
            Module.RegisterDefaultDependencies(services, configuration, signingKey);

            var serviceProvider = services.BuildServiceProvider();
            // A scope is needed because the DbContext and RoleManager are scoped. It is disposed
            // before the provider is returned.
            using (var scope = serviceProvider.CreateScope())
            {
                // This creates the tables from the model when the database has none. It leaves an
                // existing database as it is and applies no migrations.
                await scope.ServiceProvider.GetRequiredService<SecurityDbContext>().Database.EnsureCreatedAsync();
                var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                foreach (var role in new BaseRoles().GetAllRoles())
                {
                    // Checking first makes seeding repeatable, so a second run on the same
                    // database adds no duplicate roles.
                    if (!await roleManager.RoleExistsAsync(role))
                    {
                        await roleManager.CreateAsync(new IdentityRole(role));
                    }
                }
            }
            return serviceProvider;
        }
    }
}
