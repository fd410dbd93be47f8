// The host's part, no more: start the host stand-in, create the plug-in, dispose it, print the log.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Brarovo.Front.Api.CheckBoxCashRegisterUA;
using Brarovo.Front.Api.Hosting;

public static class Program
{
    public static int Main(string[] args)
    {
        // Passing false leaves out the byte-order mark, so the console output does not begin with
        // one.
        Console.OutputEncoding = new UTF8Encoding(false);
        // The first command-line argument, when given, names the data folder; otherwise a "data"
        // folder beside the executable is used.
        var dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        // Start fills PluginContext, so it must run before the plug-in is constructed.
        var host = FrontHost.Start(dataFolder);
        host.TerminalSettings.Culture = host.TerminalSettings.UICulture = new CultureInfo("uk-UA");
        try
        {
            // The constructor does the plug-in's start-up, and disposal follows at once. A throw
            // from either one reaches the catch and gives exit code 1, and the finally block
            // prints the host's error messages in both cases.
            using (new CheckBoxPlugin())
            {
                Console.WriteLine(host.IsShutDown ? "Host: the plug-in shut itself down." : "Host: the plug-in is running.");
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine($"Host: the plug-in failed to start: {e.GetType().Name}: {e.Message}");
            return 1;
        }
        finally
        {
            foreach (var message in host.ErrorMessages)
                Console.WriteLine($"Host: error message shown: {message}");
        }
    }
}
