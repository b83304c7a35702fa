// The Fennofen server stand-in: `dotnet run --project stubs/FennofenServer [--urls http://127.0.0.1:5080]`.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace FennofenServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var index = Array.IndexOf(args, "--urls");
            var url = index >= 0 && index + 1 < args.Length ? args[index + 1] : args.FirstOrDefault(a => a.StartsWith("--urls="))?.Substring(7) ?? ServerHost.DefaultUrl;
            var app = await ServerHost.StartAsync(url);
            Console.WriteLine($"Fennofen server stand-in listening on {app.BaseUrl()} (Ctrl+C to stop)");
            await app.WaitForShutdownAsync();
        }
    }
}
