// The phone stand-in's start: it loads the app as a phone's platform would and shows it as text.
//   dotnet run --project stubs/Phone -- [--data DIR] [--location LAT,LON] [--push-token TOKEN] [--multi-district] [--unbranded]
// --multi-district runs the app as built with Config.IsMultiDistrictApp (the organization list start);
// --unbranded runs it as built with IsBrandedDistrictApp false (the grades main page with its district picker).
// Commands: N or "tap N" touches element N, "type N text" types into it, "back", "menu", "quit".
using System;
using System.Globalization;
using ParentConnectionMobile;
using StandIn.Phone;

var options = new PhoneOptions();
string pushToken = null;
for (int i = 0; i < args.Length; i += 2)
{
    if (args[i] == "--multi-district" || args[i] == "--unbranded")
    {
        if (args[i] == "--multi-district")
            Config.IsMultiDistrictApp = true;
        else
            Config.IsBrandedDistrictApp = false;
        i--;
        continue;
    }
    if (i + 1 >= args.Length)
    {
        Console.Error.WriteLine("Option " + args[i] + " needs a value");
        return 2;
    }
    switch (args[i])
    {
        case "--data":
            options.DataFolder = args[i + 1];
            break;
        case "--location":
            var parts = args[i + 1].Split(',');
            options.Location = (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            break;
        case "--push-token":
            pushToken = args[i + 1];
            break;
        default:
            Console.Error.WriteLine("Unknown option " + args[i]);
            return 2;
    }
}

var phone = await Phone.StartAsync(options, () => new App());
phone.ScreenChanged = screen => Phone.Print("\n" + screen + "> ");
if (pushToken != null)
    phone.MainThread.BeginInvoke(() => Config.NotificationToken = pushToken);

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length > 0 && !await phone.CommandAsync(line))
        Phone.Print("Nothing to do for \"" + line.Trim() + "\" (N, tap N, type N text, back, menu, quit).");
}
phone.MainThread.Stop();
return 0;
