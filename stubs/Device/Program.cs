// The device stand-in's start: dotnet run --project stubs/Device [-- --app trace] [--data <dir>]
using System;

namespace Phone
{
    /// <summary>
    /// Reads --app and --data (any other argument or an unknown app exits with 2), then boots that
    /// app on a console-driven TextPhone until quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string app = null, data = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--app" && i + 1 < args.Length) app = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Device [--app trace] [--data <dir>]");
                    return 2;
                }
            }
            var start = Apps.ByName(app);
            if (start == null)
            {
                Console.Error.WriteLine($"unknown app '{app}' (known: trace; without --app: the Fennofen app)");
                return 2;
            }
            using (var phone = new TextPhone(Console.Out, data))
            {
                Console.WriteLine($"[phone] data folder: {phone.DataDir}");
                Console.WriteLine("[phone] commands: tap <id or text>, doubletap <id or text>, pull <id or text>, swipe <direction> <id or text>, type <id> <text>, back, camera [<code text>], sleep, resume, link <uri>, show, wait <ms>, quit");
                phone.Boot(start);
                phone.Run(Console.In, Console.IsInputRedirected);
            }
            return 0;
        }
    }
}
