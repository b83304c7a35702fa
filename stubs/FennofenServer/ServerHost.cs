// Part of the Fennofen server stand-in: builds and starts the web app; tests start it in-process on a free loopback port.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>The path under which the API lives, below the installation's address.</summary>
        public const string Api = "/fennofen/api";

        /// <summary>
        /// Builds the app over the data file (default: data.json beside the program) and starts it on
        /// the URL ("http://127.0.0.1:0" picks a free port; BaseUrl tells which).
        /// </summary>
        public static async Task<WebApplication> StartAsync(string url = DefaultUrl, string dataPath = null, string[] args = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning);
            if (url != null)
            {
                builder.WebHost.UseUrls(url);
            }

            builder.Services.AddSingleton(ServerData.Load(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            builder.Services.AddSignalR();

            var app = builder.Build();
            var data = app.Services.GetRequiredService<ServerData>();
            InstallationRoutes.Map(app, data);
            SessionRoutes.Map(app, data);
            UserRoutes.Map(app, data);
            ContentRoutes.Map(app, data, dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json"));

            await app.StartAsync();
            return app;
        }

        /// <summary>The address the started app listens on, with a trailing slash.</summary>
        public static string BaseUrl(this WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";

        public static ServerData Data(this WebApplication app) => app.Services.GetRequiredService<ServerData>();

        /// <summary>The installation's address as the caller reached it.</summary>
        public static string ApiUrl(this HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

        /// <summary>A DTO as JSON at the version the DTO configuration gives.</summary>
        public static IResult Dto(object dto, int status = 200) =>
            Results.Content(DtoConfigurator.DtoConverter.DtoToJson(dto), "application/json", Encoding.UTF8, status);

        public static IResult Error(int status, string message) => Dto(new ErrorResponse { ErrorMessage = message }, status);

        public static IResult Unauthorized() => Error(StatusCodes.Status401Unauthorized, "Unauthorized");

        public static async Task<T> ReadDto<T>(this HttpRequest request) where T : class
        {
            using (var reader = new StreamReader(request.Body))
            {
                return DtoConfigurator.DtoConverter.JsonToDto<T>(await reader.ReadToEndAsync());
            }
        }
    }
}
