// Stand-in for iikoFront: starts the Dejavoo plug-in with the configs directory given as the first argument,
// then runs the cashier's commands from standard input, one a line.
using System.Globalization;
using FrontHost.InMemory;
using Plugin.App;
using Resto.Front.Api;

// Hosts the plug-in from the console. It sets PluginContext to in-memory services, constructs
// DejavooPlugin, then runs one cashier command per input line until input ends.
if (args.Length < 1)
{
    Console.WriteLine("Usage: FrontHost CONFIGS_DIRECTORY");
    return 1;
}

var front = new FrontOperations(Console.In, Console.Out);
PluginContext.Operations = front;
PluginContext.Integration = new FrontIntegration(Path.GetFullPath(args[0]));
using var plugin = new DejavooPlugin();
Console.WriteLine("Dejavoo plug-in started. Commands: order|delivery N SUM, pay N card|tip|tax SUM, close N, return N, cheque N, button N, show N, wait S");

while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length < 2)
        continue;

    try
    {
        var number = int.Parse(words[1]);
        decimal Sum(int index) => decimal.Parse(words[index], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "order": front.AddOrder(number, Sum(2), false); break;
            case "delivery": front.AddOrder(number, Sum(2), true); break;
            case "pay": front.Pay(number, words[2], Sum(3)); break;
            case "close": front.Close(number); break;
            case "return": front.Return(number); break;
            case "cheque": front.Cheque(number); break;
            case "button": front.PressButton(number); break;
            case "show": break;
            case "wait": Thread.Sleep(TimeSpan.FromSeconds(number)); continue;
            default: Console.WriteLine($"Unknown command: {words[0]}"); continue;
        }

        Console.WriteLine(front.Show(number));
    }
    catch (Exception ex)
    {
        Console.WriteLine($"Error: {ex.Message}");
    }
}

return 0;
