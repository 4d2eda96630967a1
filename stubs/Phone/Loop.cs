// Stand-in for the phone (Xamarin.Forms platform side): the screen loop. One command a line,
// the screen printed after each. The head adds its own commands (scan, photo, push) to Commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Phone
{
    public static class Loop
    {
        /// <summary>Commands the head adds: name → handler of the rest of the line (run as the UI; throw PhoneException for a user error).</summary>
        public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Whether each command line is echoed ("&gt; line") before its screen.</summary>
        public static bool Echo { get; } = true;

        public const string Help =
            "commands: show | tap <name|text> | type <name> <text> | pick <name> <index|text> | row <list> <index> | check <name> |\n" +
            "          swipe <list> <index> <item text> | answer <button text> | back | refresh <list> | menu [<n>|<text>] | wait <seconds> | quit";

        /// <summary>Reads commands until quit or the end of input; prints the screen first and after each command.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            Screen.Drain();
            output.Write(Screen.Dump());
            output.Flush();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (Echo)
                {
                    output.WriteLine("> " + line);
                }
                bool quit = false;
                try
                {
                    Screen.Mark();
                    quit = Execute(line, output);
                }
                catch (PhoneException e)
                {
                    output.WriteLine("error: " + e.Message);
                }
                catch (Exception e)
                {
                    output.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
                }
                if (quit)
                {
                    output.Flush();
                    return;
                }
                try
                {
                    Screen.Drain();
                    output.Write(Screen.Dump());
                }
                catch (Exception e)
                {
                    output.WriteLine("error: the screen could not be shown: " + e);
                }
                output.Flush();
            }
        }

        /// <summary>Splits the first word (or "quoted words") off a text.</summary>
        public static string First(string text, out string rest)
        {
            text = (text ?? "").TrimStart();
            if (text.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = text.IndexOf('"', 1);
                if (end > 0)
                {
                    rest = text.Substring(end + 1).Trim();
                    return text.Substring(1, end - 1);
                }
            }
            int space = text.IndexOfAny(new[] { ' ', '\t' });
            if (space < 0)
            {
                rest = "";
                return text;
            }
            rest = text.Substring(space + 1).Trim();
            return text.Substring(0, space);
        }

        static string Unquote(string s)
        {
            s = (s ?? "").Trim();
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }

        static int Int(string s, string what)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            {
                throw new PhoneException($"{what} must be a number, not \"{s}\"");
            }
            return n;
        }

        /// <summary>Carries out one command line; true for quit.</summary>
        public static bool Execute(string line, TextWriter output = null)
        {
            string cmd = First(line, out string rest).ToLowerInvariant();
            switch (cmd)
            {
                case "show":
                case "":
                    return false;
                case "quit":
                case "exit":
                    return true;
                case "help":
                    output?.WriteLine(Help + (Commands.Count > 0 ? "\n          " + string.Join(" | ", Commands.Keys) : ""));
                    return false;
                case "tap":
                    Screen.Tap(Unquote(rest));
                    return false;
                case "type":
                    {
                        string name = First(rest, out string text);
                        Screen.Type(name, Unquote(text));
                        return false;
                    }
                case "pick":
                    {
                        string name = First(rest, out string index);
                        Screen.Pick(name, Unquote(index));
                        return false;
                    }
                case "row":
                    {
                        string a = First(rest, out string b);
                        if (b.Length == 0)
                        {
                            Screen.Row(null, Int(a, "the row"));
                        }
                        else
                        {
                            Screen.Row(a, Int(b, "the row"));
                        }
                        return false;
                    }
                case "check":
                    Screen.Check(Unquote(rest));
                    return false;
                case "swipe":
                    {
                        string list = First(rest, out string rest2);
                        string index = First(rest2, out string item);
                        if (!int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                        {
                            // swipe <SwipeView name> <item text>
                            Screen.Swipe(list, 0, Unquote(rest2));
                        }
                        else
                        {
                            Screen.Swipe(list, n, Unquote(item));
                        }
                        return false;
                    }
                case "answer":
                    Screen.Answer(Unquote(rest));
                    return false;
                case "back":
                    Screen.Back();
                    return false;
                case "refresh":
                    Screen.Refresh(Unquote(rest));
                    return false;
                case "menu":
                    Screen.Menu(Unquote(rest));
                    return false;
                case "wait":
                    {
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                        {
                            throw new PhoneException($"wait needs seconds, not \"{rest}\"");
                        }
                        Screen.Wait(seconds);
                        return false;
                    }
            }
            if (Commands.TryGetValue(cmd, out var handler))
            {
                Screen.Run(() => handler(rest));
                return false;
            }
            throw new PhoneException($"unknown command \"{cmd}\" ({Help.Replace("\n", " ")})");
        }
    }
}
