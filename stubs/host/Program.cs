// The start: it does the phone's part at launch (stand-in of the phone's shell). It reads the manifest's start
// page, creates the app's App, navigates there and runs the UI thread. The screen and the touch are text: after
// each command it prints the current page. A dialog or chooser takes the next line as its answer.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PhoneStub;

static class Program
{
    static int Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Handset.ReadAnswer = Console.ReadLine;
        Handset.Launch(typeof(mibeRio.App).Assembly);
        Run(() => Handset.Pump());
        while (!Handset.Closed)
        {
            Console.WriteLine(Screen.Render());
            Console.Write("> ");
            var line = Console.ReadLine();
            if (line == null) line = "quit";
            line = line.Trim();
            if (line.Length == 0) continue;
            var parts = line.Split(new[] { ' ' }, 3);
            string cmd = parts[0], a = parts.Length > 1 ? parts[1] : "", b = parts.Length > 2 ? parts[2] : "";
            Run(() =>
            {
                switch (cmd)
                {
                    case "show": break;
                    case "tap": if (!Screen.Tap(line.Substring(4).Trim())) Console.WriteLine("nothing to tap: " + a); break;
                    case "type":
                        var box = Screen.Shown(a);
                        if (box is TextBox t) t.Text = b;
                        else if (box is PasswordBox p) p.Password = b;
                        else Console.WriteLine("no text box " + a);
                        break;
                    case "pick":
                        if (Screen.Shown(a) is Selector s) s.SelectedIndex = int.Parse(b);
                        else Console.WriteLine("no list " + a);
                        break;
                    case "check":
                        if (Screen.Shown(a) is CheckBox) Screen.Tap(a);
                        else Console.WriteLine("no check box " + a);
                        break;
                    case "date":
                        if (Screen.Shown(a) is DateTimePickerBase d) d.Value = DateTime.Parse(b, CultureInfo.InvariantCulture);
                        else Console.WriteLine("no date or time picker " + a);
                        break;
                    case "back": Handset.BackKey(); break;
                    case "gps": Handset.Gps(double.Parse(a, CultureInfo.InvariantCulture), double.Parse(b, CultureInfo.InvariantCulture)); break;
                    case "wait": Handset.Wait(double.Parse(a, CultureInfo.InvariantCulture)); break;
                    case "quit": Handset.Exit(); break;
                    default: Console.WriteLine("commands: show, tap, type, pick, check, date, back, gps, wait, quit"); break;
                }
                Handset.Pump();
            });
        }
        return 0;
    }

    static void Run(Action a)
    {
        try { a(); }
        catch (Exception e) when (Handset.Closed)
        {
            Console.Error.WriteLine(e);
        }
    }
}
