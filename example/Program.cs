// The start: does the phone's part for zeusWeather. It starts the weather-server stand-in, makes a fresh
// app process on a device, launches the app's MainLauncher activity as the home screen does, performs
// the user's steps given on the command line, and prints what the phone shows.
//
// usage: example.exe [LAT LON] [--sdk=N] [--offline] [--widget] [step ...]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Locations;
using Android.OS;
using Android.StandIn;
using WeatherServer;

internal static class Program
{
    private static int Main(string[] args)
    {
        double lat = 0, lon = 0;
        var hasLocation = args.Length >= 2 && double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                          && double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
        var rest = args.Skip(hasLocation ? 2 : 0).ToList();

        server = new StubWeatherServer(0);
        using (var phone = new Phone(typeof(zeusWeather.MainActivity).Assembly, Path.Combine(Path.GetTempPath(), "zeusWeather-example-" + Guid.NewGuid().ToString("N"))))
        {
            phone.Prefs.Edit().PutString("apixu_base_address", server.BaseAddress)
                .PutString("openweathermap_base_address", server.BaseAddress)
                .PutString("waqi_base_address", server.BaseAddress).Commit();
            if (hasLocation)
                phone.LastKnown[LocationManager.NetworkProvider] = new Location(LocationManager.NetworkProvider) { Latitude = lat, Longitude = lon, Accuracy = 500 };
            else
                foreach (var p in phone.ProvidersEnabled.Keys.ToList()) phone.ProvidersEnabled[p] = false;
            foreach (var option in rest.Where(a => a.StartsWith("--")))
            {
                if (option.StartsWith("--sdk=")) phone.SdkInt = (BuildVersionCodes)int.Parse(option.Substring(6));
                if (option == "--offline") Network(phone, false);
            }
            if (rest.Contains("--widget")) Console.WriteLine("> widget #" + phone.PlaceWidget(typeof(zeusWeather.AppWidget)));

            Console.WriteLine("> launch");
            phone.Launch();
            foreach (var step in rest.Where(a => !a.StartsWith("--")))
            {
                Console.WriteLine("> " + step);
                Perform(phone, step);
                phone.Wait(0.3); // work the app started off the UI thread lands
            }
            phone.Wait(0.5);
            Console.Write(phone.Describe());
            server.Dispose();
            return phone.Crashes.Count == 0 ? 0 : 1;
        }
    }

    private static StubWeatherServer server;

    // The device goes off line: its network is gone and the weather services can't be reached.
    private static void Network(Phone phone, bool on)
    {
        phone.NetworkConnected = on;
        server.Dispose();
        if (on) server = new StubWeatherServer(server.Port);
    }

    // Steps: tap:ID drawer:ID page:PAGER_ID:N pull:ID seek:ID:N type:ID:TEXT row:LIST_ID:N ok time:H:M back
    //        fix:LAT,LON[,ACCURACY] network:on|off location:on|off launch wait:SECONDS widget notification:N tapwidget:N show
    private static void Perform(Phone phone, string step)
    {
        var parts = step.Split(new[] { ':' }, 3);
        var arg = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "tap": phone.Tap(arg); break;
            case "drawer": phone.PickDrawerItem(arg); break;
            case "page": phone.MovePager(arg, int.Parse(parts[2])); break;
            case "pull": phone.Pull(arg); break;
            case "seek": phone.MoveSeekBar(arg, int.Parse(parts[2])); break;
            case "type": phone.Type(arg, parts[2]); break;
            case "row": phone.TapRow(arg, int.Parse(parts[2])); break;
            case "ok": phone.PressDialogButton(); break;
            case "time": phone.SetTimePicker(int.Parse(arg), int.Parse(parts[2])); break;
            case "back": phone.PressBack(); break;
            case "launch": phone.Launch(); break;
            case "wait": phone.Wait(double.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "widget": Console.WriteLine("   widget #" + phone.PlaceWidget(typeof(zeusWeather.AppWidget))); break;
            case "notification": phone.TapNotification(int.Parse(arg)); break;
            case "tapwidget": phone.TapWidget(int.Parse(arg)); break;
            case "show": Console.Write(phone.Describe()); break;
            case "network": Network(phone, arg == "on"); break;
            case "location": foreach (var p in phone.ProvidersEnabled.Keys.ToList()) phone.ProvidersEnabled[p] = arg == "on"; break;
            case "fix":
                var c = arg.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                phone.DeliverLocation(new Location(LocationManager.GpsProvider) { Latitude = c[0], Longitude = c[1], Accuracy = c.Length > 2 ? (float)c[2] : 20 });
                break;
            default: throw new ArgumentException("unknown step " + step);
        }
    }
}
