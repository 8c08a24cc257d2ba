// Stand-in for the Unity player: builds the main scene, runs its frames and takes a player's typed
// input from standard input, one command a line.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Reads commands until standard input ends or a line reads quit, with surrounding spaces
    /// allowed. A bad number (FormatException) or a tile that does not exist
    /// (InvalidOperationException from Drag's First) prints a notice and the loop goes on; any
    /// other exception leaves Main before Engine.Quit.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Console.WriteLine(Execute(line)); }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException) { Console.WriteLine("no such number or tile: " + line); }
        }
        Engine.Quit();
    }

    // A new scene, as the player loads it, with its first frame run.
    public static void Start()
    {
        Engine.NewScene();
        Scene.Build();
        // One frame runs before the first command is read, so the first show or click sees the
        // scene after a frame rather than as just built.
        Engine.Frame();
    }

    public static string Execute(string line)
    {
        // Runs of spaces give no empty words, and a blank line leaves the array empty, so
        // FirstOrDefault is null and the reply is empty.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null: return "";
            case "click" when words.Length == 2: return Click(words[1]);
            // Coordinates come in column-row pairs after the word, so the count must be odd and at
            // least three: drag 0 0 1 0 2 1 has seven words and touches three tiles.
            case "drag" when words.Length >= 3 && words.Length % 2 == 1: Drag(words.Skip(1).Select(int.Parse).ToArray()); return "dragged";
            // Invariant culture makes 0.5 parse as half a second whatever the machine's locale.
            case "wait" when words.Length == 2: Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); return "waited " + words[1] + " s";
            case "show": return Show();
            case "gridtool" when words.Length == 2 && (words[1] == "generate" || words[1] == "clear"): return GridTool(words[1]);
            // A known command with the wrong number of words also gets this usage line.
            default: return "commands: click NAME | click PARENT/NAME | drag C R [C R ...] | wait SECONDS | show | gridtool generate|clear | quit";
        }
    }

    // The buttons a touch can press: active, interactable, under no non-interactable CanvasGroup,
    // on the screen.
    static Button[] Pressable() => UnityEngine.Object.FindObjectsOfType<Button>().Where(b =>
    {
        // Walks from the button up through every ancestor; any CanvasGroup on the way with
        // interactable off rules the button out, whatever its own state.
        for (var t = b.transform; t != null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() is CanvasGroup g && !g.interactable) return false;
        var p = Camera.main.WorldToScreenPoint(b.transform.position);
        // Points on the screen edges count as on screen; depth is not checked.
        return b.interactable && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }).ToArray();

    /// <summary>
    /// Parent/name is the form Show lists and Click accepts. It tells apart buttons that share a
    /// name, such as ButtonResume in WindowPause and in WindowRules.
    /// </summary>
    static string Path(Button b) => b.transform.parent.name + "/" + b.name;

    public static string Click(string name)
    {
        // A bare name takes the first pressable match in FindObjectsOfType order; the parent path
        // picks one among repeated names.
        var button = Pressable().FirstOrDefault(b => b.name == name || Path(b) == name);
        if (button == null)
            return "no button " + name + " to press";
        // Read before the click, since AuroraButton's listener checks the same flag and the click
        // may change it; the reply then says the press did nothing.
        var ignored = !au.ui.inputEnabled;
        button.onClick.Invoke();
        return "clicked " + name + (ignored ? " (input disabled: ignored)" : "");
    }

    // Touches the tile of column C, row R, moves over each next one and releases: a frame a step.
    public static void Drag(params int[] cells)
    {
        // Every tile is looked up before any touch, so a pair with no tile throws from First
        // before the mouse moves at all.
        var positions = Enumerable.Range(0, cells.Length / 2).Select(i => Camera.main.WorldToScreenPoint(
            UnityEngine.Object.FindObjectsOfType<Tile>().First(t => t.x == cells[2 * i] && t.y == cells[2 * i + 1]).transform.position)).ToList();
        foreach (var position in positions)
        {
            Engine.SetMouse(position, true);
            Engine.Frame();
        }
        // The release comes at the last tile with one extra frame, so drag 0 0 1 0 takes three
        // frames.
        Engine.SetMouse(positions.Last(), false);
        Engine.Frame();
    }

    public static string Show()
    {
        var s = new StringBuilder();
        s.AppendLine("window: " + (au.ui.openedWindow == null ? "none" : au.ui.openedWindow.name));
        var tiles = UnityEngine.Object.FindObjectsOfType<Tile>();
        // Rows in ascending y, and each row's letters in ascending x.
        foreach (var row in tiles.GroupBy(t => t.y).OrderBy(g => g.Key))
            s.AppendLine("  " + string.Join(" ", row.OrderBy(t => t.x).Select(t => t.letterText.text)));
        foreach (var p in UnityEngine.Object.FindObjectsOfType<Player>().OrderBy(p => p.name))
            s.AppendLine($"{p.name}{(p.GetComponent<ActivePlayer>() ? " (turn)" : "")}: {p.currentSeconds:0.0} s, wins {p.wins}, words {p.wordsFound}");
        // Tile letters are left out because the grid lines already show them; newlines become " |
        // " so each text stays on one line.
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text != "" && !t.transform.parent.GetComponent<Tile>()))
            s.AppendLine(text.name + ": " + text.text.Replace("\n", " | "));
        s.Append("buttons: " + string.Join(", ", Pressable().Select(Path)));
        return s.ToString();
    }

    public static string GridTool(string command)
    {
        var tool = UnityEngine.Object.FindObjectOfType<GridInspectorExtend>();
        if (command == "generate")
            tool.GenerateGrid();
        else
            tool.ClearGrid();
        // Lists the tool object's direct children after the change, by local position.
        return "squares: " + string.Join(" ", tool.transform.Cast<Transform>().Select(t => t.localPosition));
    }
}
