// Part of the Fennofen server stand-in: what the installation tells about itself (API info, compatibility check,
// maintenance notice) and the plain sign-in page that stands in for a SAML identity provider.
using System;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.LatestDto;

namespace FennofenServer
{
    public static class InstallationRoutes
    {
        public static void Map(WebApplication app, ServerData data)
        {
            app.MapGet("/", (HttpRequest request) => Results.Content(SignInPage(null), "text/html"));

            app.MapGet(ServerHost.Api + "/info", (HttpRequest request) => ServerHost.Dto(new ApiInfoDto
            {
                CompanyName = data.Installation.CompanyName,
                ApiVersion = data.Installation.ApiVersion.ToString(),
                ApiUrl = request.ApiUrl(),
                Features = data.FeaturesList()
            }));

            app.MapPost(ServerHost.Api + "/compatibility", async (HttpRequest request) =>
            {
                var check = await request.ReadDto<CompatibilityCheckRequest>();
                var success = check != null && check.MinimumServerVersion <= data.Installation.ApiVersion;
                return ServerHost.Dto(new CompatibilityCheckResponse(success, data.Installation.AuthenticationType,
                    success ? null : $"The server's API version {data.Installation.ApiVersion} is older than the app needs ({check?.MinimumServerVersion}).",
                    data.Installation.ServerVersion) { Features = data.FeaturesList() });
            });

            // The notice is answered only while it is due; otherwise there is no content.
            app.MapGet(ServerHost.Api + "/maintenance", (HttpRequest request) =>
            {
                if (data.Authenticate(request) == null)
                {
                    return ServerHost.Unauthorized();
                }

                var notice = data.Maintenance;
                var now = DateTime.UtcNow;
                return notice == null || now < notice.DisplayFrom.ToUniversalTime() || now > notice.DisplayTo.ToUniversalTime()
                    ? Results.NoContent()
                    : ServerHost.Dto(new MaintenanceModelDTO { MaintenanceMessage = notice.Message, DisplayFrom = notice.DisplayFrom, DisplayTo = notice.DisplayTo });
            });
        }

        /// <summary>The stand-in identity provider's page: user name and password, posted to the SAML sign-in route.</summary>
        public static string SignInPage(string error) =>
            "<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width\"><title>Fennofen sign-in</title></head><body>"
            + "<h1>Fennofen sign-in</h1>"
            + (error == null ? "" : $"<p id=\"error\" style=\"color:red\">{WebUtility.HtmlEncode(error)}</p>")
            + "<form method=\"post\" action=\"fennofen/saml/signin\">"
            + "<p><label>User name <input id=\"username\" name=\"username\" autocomplete=\"username\"></label></p>"
            + "<p><label>Password <input id=\"password\" name=\"password\" type=\"password\"></label></p>"
            + "<p><button id=\"signin\" type=\"submit\">Sign in</button></p></form></body></html>";
    }
}
