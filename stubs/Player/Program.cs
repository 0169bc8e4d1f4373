// Stand-in of the Unity player: loads the start level, runs frames and reads the host's input lines:
//   GAMEOBJECT METHOD ARGUMENT   delivered with SendMessage, as the phone's native UI does
//   click X Y | touch began|moved|ended X Y [FINGER] | type TEXT | key KEYCODE   fed input
//   frames N | await TEXT (frames until TEXT is printed, since the last command that is not an await) | gui | quit
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    static bool quit;
    static int commandMark;
    static int frameSleepMs = int.TryParse(Environment.GetEnvironmentVariable("READER_FRAME_SLEEP_MS"), out var ms) ? ms : 5;

    public static int Main(string[] args)
    {
        bool store = args.Contains("--store");
        string inputFile = args.FirstOrDefault(a => !a.StartsWith("--"));
        Console.SetOut(Printed.Writer);
        Phone.Register();
        Levels.Register(store, args.Contains("--ios"), args.Contains("--viewer"));
        Host.Quitting += () => quit = true;
        Application.LoadLevel(0);
        Host.Frames(2); // the level loads at the end of the first frame, its objects start in the second
        using (TextReader input = inputFile != null ? File.OpenText(inputFile) : Console.In)
        {
            string line;
            while (!quit && (line = input.ReadLine()) != null)
            {
                if (!line.TrimStart().StartsWith("await")) commandMark = Printed.Count;
                Console.WriteLine("> " + line);
                Execute(line.Trim());
            }
        }
        return 0;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n && !quit; i++) { Host.Frame(); if (frameSleepMs > 0) Thread.Sleep(frameSleepMs); }
    }

    static void Execute(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Length > w[0].Length ? line.Substring(w[0].Length).Trim() : "";
        switch (w[0])
        {
            case "quit": Application.Quit(); return;
            case "frames": Frames(int.Parse(w[1])); return;
            case "gui": Console.WriteLine(GUI.DumpLastFrame()); return;
            case "type": Input.FeedText(rest); Frames(1); return;
            case "key": Input.FeedKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Frames(2); return;
            case "click": Input.FeedClick(F(w[1]), F(w[2].Split(' ')[0])); Frames(3); return;
            case "touch":
            {
                string[] t = rest.Split(' ');
                Input.FeedTouch((TouchPhase)Enum.Parse(typeof(TouchPhase), t[0], true), new Vector2(F(t[1]), F(t[2])), t.Length > 3 ? int.Parse(t[3]) : 0);
                Frames(1);
                return;
            }
            case "await":
            {
                for (int i = 0; i < 3000 && !quit && !Seen(rest); i++) Frames(1);
                if (!Seen(rest)) Console.WriteLine("await: '" + rest + "' not seen in 3000 frames");
                return;
            }
        }
        if (w.Length < 2 || !Deliver(w[0], w[1], w.Length > 2 ? w[2] : null)) { Console.WriteLine("no game object '" + w[0] + "'"); return; }
        Frames(1);
    }

    /// <summary>Delivers a message as the native UI does; it learns its callbacks' roles from the initialization message.</summary>
    public static bool Deliver(string gameObject, string method, string argument)
    {
        GameObject target = GameObject.Find(gameObject);
        if (target == null) return false;
        if (method == "initializeReaderNativeStoreUiBackEnd") Phone.NativeUi.Learn(argument);
        target.SendMessage(method, argument, SendMessageOptions.RequireReceiver);
        return true;
    }

    /// <summary>Whether TEXT was printed (input lines echoed aside) since the last command that is not an await.</summary>
    static bool Seen(string text)
    {
        return Printed.Since(commandMark).Split('\n').Any(l => !l.StartsWith("> ") && l.Contains(text));
    }

    static float F(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }
}

/// <summary>Standard output that keeps what was printed, so `await` can wait for a line.</summary>
static class Printed
{
    static readonly System.Text.StringBuilder all = new System.Text.StringBuilder();
    public static readonly TextWriter Writer = new Tee(Console.Out);
    public static int Count { get { lock (all) return all.Length; } }
    public static string Since(int mark) { lock (all) return all.ToString(mark, all.Length - mark); }

    sealed class Tee : TextWriter
    {
        readonly TextWriter inner;
        public Tee(TextWriter inner) { this.inner = inner; }
        public override System.Text.Encoding Encoding { get { return inner.Encoding; } }
        public override void Write(char value) { lock (all) { all.Append(value); inner.Write(value); } }
        public override void Write(string value) { lock (all) { all.Append(value); inner.Write(value); } }
        public override void WriteLine(string value) { Write(value + Environment.NewLine); inner.Flush(); }
    }
}
