// Part of the Fennofen server stand-in: sign-in by user name and password, by one-time (QR) token and by the
// stand-in SAML page; each issues a bearer token that later calls carry.
using System;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    /// <summary>
    /// Maps three sign-ins, each answering success with the user and a token from IssueToken: a
    /// JSON name and password, a one-time token, and a form post that stores its user under a new
    /// in-memory cookie session and redirects to samllogin, which trades that cookie for the token.
    /// </summary>
    public static class SessionRoutes
    {
        public const string SamlCookie = "FennofenSamlSession";

        public static void Map(WebApplication app, ServerData data)
        {
            var samlSessions = new ConcurrentDictionary<string, ServerUser>();

            app.MapPost(ServerHost.Api + "/session/login", async (HttpRequest request) =>
            {
                var login = await request.ReadDto<LoginRequest>();
                var user = data.FindUser(login?.Login, login?.Password);
                return user == null
                    ? ServerHost.Error(StatusCodes.Status401Unauthorized, "Invalid user name or password.")
                    : SignedIn(data, user);
            });

            app.MapPost(ServerHost.Api + "/session/onetimelogin", (string token) =>
            {
                var user = string.IsNullOrEmpty(token) ? null : data.UseOneTimeToken(token);
                return user == null ? ServerHost.Error(StatusCodes.Status401Unauthorized, "Invalid one time token.") : SignedIn(data, user);
            });

            app.MapPost("/fennofen/saml/signin", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var user = data.FindUser(form["username"], form["password"]);
                if (user == null)
                {
                    return Results.Content(InstallationRoutes.SignInPage("Invalid user name or password."), "text/html");
                }

                var session = Guid.NewGuid().ToString("N");
                samlSessions[session] = user;
                context.Response.Cookies.Append(SamlCookie, session, new CookieOptions { HttpOnly = true, Path = "/" });
                return Results.Redirect(ServerHost.Api + "/session/samllogin");
            });

            // The app's web view stops here and hands the page's cookies to the app, which calls this route again.
            app.MapGet(ServerHost.Api + "/session/samllogin", (HttpRequest request) =>
                request.Cookies.TryGetValue(SamlCookie, out var session) && samlSessions.TryGetValue(session, out var user)
                    ? SignedIn(data, user)
                    : ServerHost.Unauthorized());
        }

        private static IResult SignedIn(ServerData data, ServerUser user) =>
            ServerHost.Dto(new LoginResponse { User = user.ToDto(), AuthenticationToken = data.IssueToken(user) });
    }
}
