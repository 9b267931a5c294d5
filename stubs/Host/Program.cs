// Stand-in for the Android device: the desktop start of the app. Starts the app on the stand-in
// device, shows its screen as text and reads the user's commands from standard input.
using System;
using System.Text;
using TALVITIA.StandIn.Host;

string api = Screen.DefaultApi;
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--api")
    {
        api = args[i + 1];
    }
}
Console.OutputEncoding = Encoding.UTF8;
using (var screen = new Screen(api))
{
    Console.WriteLine(screen.Render());
    string line;
    while (!screen.Closed && (line = Console.ReadLine()) != null)
    {
        line = line.Trim();
        if (line == "quit")
        {
            break;
        }
        if (line.Length == 0)
        {
            continue;
        }
        if (Console.IsInputRedirected)
        {
            Console.WriteLine("> " + line);
        }
        Console.WriteLine(screen.Run(line));
    }
}
