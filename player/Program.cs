// The start: runs the game headless on the engine stand-in and takes typed commands on standard input.
// Usage: dotnet run --project player [SceneName]   (no name: build index 0, the scene holding Splash)
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    const string Help = @"commands:
  wait <seconds>                 advance game time
  press <Action>                 press a controller action (RewiredConsts.Action name or id)
  key <KeyCode> | button <name>  press a keyboard key / an input button
  click <Component.Method> [arg] invoke a public handler on the live object, as a button does
  click <object>                 click the button (or flip the toggle) on the named live object
  type <object> <text>           type into the input field on the named object
  join <nick> [userId] [json]    a phone joins the room (with player properties)
  host <nick> <ROOM> [Scene]     another app instance creates a room for the game to join
  leave <nick>                   a phone leaves
  send <nick> <code> <json>      a phone sends an event
  rpc <nick> <Method> [json]     a phone calls the game's RPC with a JSON array of arguments
  chat <user> <message>          a Twitch chat line
  texts                          print the texts visible on screen
  quit";

    public static int Main(string[] args)
    {
        Photon.Realtime.PhotonServer.OnSent += r => Console.WriteLine("[to phones] " + r);
        // Starts the given scene, or with no name the scene at build index 0, then advances a
        // tenth of a second of game time before the first command is read.
        Engine.Start(args.Length > 0 ? args[0] : null);
        Engine.Advance(0.1f);
        string line;
        // Reading stops at end of input, on a quit command, or when the game itself asks to quit;
        // a failing command prints its message and the loop goes on.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            try
            {
                if (!Run(line.Trim()))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                // Commands that call handlers through reflection get their errors wrapped in a
                // TargetInvocationException, so the inner message is the one worth showing.
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>
    /// Returns false only for quit; every other line, including blank and unknown ones, keeps the
    /// loop running.
    /// </summary>
    static bool Run(string line)
    {
        var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing, so command scripts can hold comments.
        if (parts.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        string rest = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            // Invariant culture makes "0.5" parse the same on any machine locale.
            case "wait": Engine.Advance(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            // Each input command is followed by one engine step so the game handles it before the
            // next line; wait advances time itself and texts only reads.
            case "press": Commands.Press(rest); Engine.Step(); break;
            case "key": Input.Press(Enum.Parse<KeyCode>(rest, true)); Engine.Step(); break;
            case "button": Input.PressButton(rest); Engine.Step(); break;
            case "click": Commands.Click(rest); Engine.Step(); break;
            case "type": Commands.Type(rest); Engine.Step(); break;
            case "join": Commands.Join(rest); Engine.Step(); break;
            case "host": Commands.Host(rest); Engine.Step(); break;
            case "leave": Commands.Leave(rest); Engine.Step(); break;
            case "send": Commands.Send(rest); Engine.Step(); break;
            case "rpc": Commands.Rpc(rest); Engine.Step(); break;
            case "chat": Commands.Chat(rest); Engine.Step(); break;
            case "texts": foreach (var t in Commands.VisibleTexts()) Console.WriteLine("  \"" + t + "\""); break;
            case "quit": return false;
            // An unknown command word prints the command list instead of failing.
            default: Console.WriteLine(Help); break;
        }
        return true;
    }
}
