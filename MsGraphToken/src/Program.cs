/*
 * Gets an access token for calendar read/write through MSAL. It prints the token, account id, user
 * name and remaining lifetime in ticks, or prints ABBRUCH and exits with -1 on failure. Main
 * blocks on the async token method. That method tries the cached account silently and falls back
 * to an interactive prompt, unless forceLogin asks for a prompt straight away.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace MsGraphToken {
    class Program {
        static void Main(string[] args) {
            // Kommandozeilenargument "forceLogin" braucht man immer, wenn WIN-NT-Nutzer gewechselt wird!
            AuthenticationResult authResult = null;
            try {
                // Only an exact first argument "forceLogin" forces the prompt. Result blocks, and
                // the catch below turns any failure into a null authResult.
                authResult = GetTokenInteractivly(args.Length > 0 && args[0] == "forceLogin").Result;
            } catch (Exception) {
                // Login fehlgeschlagen
                authResult = null;
            }
            if (authResult == null) {
                Console.WriteLine("ABBRUCH");
                Environment.Exit(-1);
            } else {
                var expireLocalDateTime = authResult.ExpiresOn.LocalDateTime;
                // Lifetime is measured against the local clock, so an expiry at 10:30 seen at
                // 10:00 prints 18000000000 ticks (30 minutes at 100 ns per tick).
                var expireTimeSpan = expireLocalDateTime - DateTime.Now;
                Console.WriteLine("AccessToken:" + authResult.AccessToken);
                Console.WriteLine("Id:" + authResult.Account.HomeAccountId.Identifier);
                Console.WriteLine("Name:" + authResult.Account.Username);
                Console.WriteLine("ExpireTicks:" + expireTimeSpan.Ticks);
            }
        }

        // benötigtes NuGet-Paket: "Microsoft.Identity.Client"
        // =============================================================================================
        private static async Task<AuthenticationResult> GetTokenInteractivly(bool forceLogin) {
            string[] scopes = { "calendars.readwrite" };

            var authority = Environment.GetEnvironmentVariable("MSGRAPHTOKEN_AUTHORITY");
            // Without the environment variable the common authority is used with instance
            // discovery on; a custom authority turns discovery off.
            var app = PublicClientApplicationBuilder
                .Create("YOUR_CLIENT_ID")
                .WithAuthority(authority ?? "https://login.microsoftonline.com/common")
                .WithInstanceDiscovery(authority == null)
                .WithDefaultRedirectUri()
                .Build();

            var accounts = await app.GetAccountsAsync();

            AuthenticationResult result;
            if (forceLogin) {
                // erzwingt den Dialog zur LoginID-Abfrage!
                result = await app.AcquireTokenInteractive(scopes)
                .WithPrompt(Prompt.ForceLogin).ExecuteAsync();
            } else {
                try {
                    // An empty cache gives a null account here, which leads to the interactive
                    // fallback.
                    result = await app.AcquireTokenSilent(scopes, accounts.FirstOrDefault())
                        .ExecuteAsync();
                } catch (MsalUiRequiredException) {
                    // A MsalUiRequiredException happened on AcquireTokenSilent.
                    // This indicates we need to call AcquireTokenInteractive to acquire a token
                    result = await app.AcquireTokenInteractive(scopes).ExecuteAsync();
                }
            }
            return result;
        }
    }
}
