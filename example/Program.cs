/*
 * Runs one sign-up, sign-in and refresh against the library from the command line and prints each
 * returned token. Wiring builds the service container and prepares the database first, and all
 * three calls use one DI scope. Any exception ends the run with exit code 1 after printing its
 * message.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using EVSANO.Security.Example;
using EVSANO.Security.Interfaces;
using EVSANO.Security.Models;

// Usage: dotnet run --project example -- <login> <e-mail> <password>
if (args.Length != 3)
{
    // Exactly three arguments are required; with any other count the program prints usage and
    // exits with code 1.
    Console.WriteLine("Usage: dotnet run --project example -- <login> <e-mail> <password>");
    return 1;
}
// The path is built from the output folder, not the working directory, and the file is not
// optional, so Build throws if it is missing.
var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .Build();
// A fresh 256-bit key each run: the tokens printed here are only shown, never validated later.
var signingKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
// The connection string comes from the "Security" entry under ConnectionStrings. The provider is
// disposed when the program ends.
using var serviceProvider = await Wiring.BuildAsync(configuration, configuration.GetConnectionString("Security"), signingKey);
using var scope = serviceProvider.CreateScope();
var accountService = scope.ServiceProvider.GetRequiredService<IAccountService>();
try
{
    // The login also fills the first and last names. Password and confirmation are the same
    // argument, so they always match.
    Print("Sign-up", await accountService.SignUpAsync(new RegistrationModel
    {
        LastName = args[0],
        FirstName = args[0],
        UserName = args[0],
        Email = args[1],
        Password = args[2],
        ConfirmPassword = args[2]
    }));
    // This signs in with the e-mail as UserName; the tests show that sign-in accepts a login, an
    // e-mail or a phone number.
    var signedIn = await accountService.SignInAsync(new CredentialsModel { UserName = args[1], Password = args[2] });
    Print("Sign-in", signedIn);
    Print("Refresh", await accountService.RefreshAccessTokenAsync(signedIn.RefreshToken));
    return 0;
}
catch (Exception exception)
{
    // Validation failures, such as a login already taken, end here.
    Console.WriteLine(exception.Message);
    return 1;
}

// Prints Roles as a single string and Expires as a number, and leaves out the access token itself.
static void Print(string step, U1JsonWebToken token)
{
    Console.WriteLine($"{step}: Id={token.Id} Roles={token.Roles} Expires={token.Expires} RefreshToken={token.RefreshToken}");
}
