using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorleLia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays a new scene of the host, with a save folder of its own.
public abstract class Game
{
    protected readonly string dataPath = Directory.CreateTempSubdirectory().FullName;

    protected Game()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        UnityEngine.Random.InitState(7);
        Host.Start();
    }

    protected static void Click(string name) => Assert.Equal("clicked " + name, Host.Click(name));
    protected static void Wait(float seconds) => Host.Execute("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

    protected static void WaitFor(Func<bool> condition, float seconds = 20)
    {
        for (float t = 0; !condition(); t += 0.1f)
        {
            Assert.True(t < seconds, "waited in vain");
            Wait(0.1f);
        }
    }

    protected static T Get<T>(string name) where T : Component =>
        Object.FindObjectsOfType<Transform>().Select(t => t.GetComponent<T>()).First(c => c != null && c.name == name);

    protected static string Window => au.ui.openedWindow == null ? null : au.ui.openedWindow.name;
    protected static Player Seat(string name) => Get<Player>(name);
    protected static Player Active => Object.FindObjectsOfType<Player>().SingleOrDefault(p => p.GetComponent<ActivePlayer>() != null);
    protected static Tile[] Tiles => Object.FindObjectsOfType<Tile>();
    protected static Tile TileAt(int x, int y) => Tiles.FirstOrDefault(t => t.x == x && t.y == y);
    protected static bool Pressable(string name) => Host.Show().Split('\n').Last().Contains("/" + name);

    protected static string Output(Action action)
    {
        var output = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); } finally { Console.SetOut(output); }
        return writer.ToString();
    }

    protected static WordList Theme => au.game.currentLangWordList.lists.First(l => l.locName == Get<Text>("themeTextBoard").text);

    protected static string[] Words(WordList list)
    {
        var path = Path.Combine(Application.persistentDataPath, list.wordListAsset.name + ".txt");
        return (File.Exists(path) ? File.ReadAllText(path) : list.wordListAsset.text).Split('\n').Where(w => w.Length > 1).ToArray();
    }

    // A word list of q, x and z: two words of each length from 3 to 9, none holding another.
    protected static string[] QxzWords => Enumerable.Range(1, 7).SelectMany(n => new[] { "q" + new string('x', n) + "q", "z" + new string('x', n) + "z" }).ToArray();

    // Hotseat for 2 to 4, or a single game against the first opponent (players 1).
    protected static void StartGame(int players)
    {
        if (players == 1)
        {
            Click("ButtonSingle");
            Wait(1);
            Click("Opponent1/ButtonOpponent");
            Wait(1);
            Click("ButtonStartSingle");
        }
        else
        {
            Click("ButtonHotseat");
            Wait(1);
            Click("ButtonPlayers" + players);
        }
        WaitFor(() => Pressable("ButtonStartRound"));
    }

    protected static void StartRound()
    {
        WaitFor(() => Pressable("ButtonStartRound"));
        Click("ButtonStartRound");
        Wait(1);
        if (Window == "WindowRules")
        {
            Click("ButtonResume");
            Wait(0.1f);
        }
    }

    // The tiles of a word of the theme on the board: column and row of each, for Host.Drag.
    protected static int[] FindWord(Func<string, bool> accept = null)
    {
        var words = Words(Theme).Where(accept ?? (w => true)).ToArray();
        List<Tile> Search(List<Tile> path)
        {
            var text = string.Concat(path.Select(t => t.letterText.text)).ToLower();
            if (words.Contains(text)) return path;
            if (!words.Any(w => w.StartsWith(text))) return null;
            var last = path.Last();
            foreach (var next in new[] { TileAt(last.x + 1, last.y), TileAt(last.x - 1, last.y), TileAt(last.x, last.y + 1), TileAt(last.x, last.y - 1) })
                if (next != null && !path.Contains(next) && Search(path.Append(next).ToList()) is List<Tile> found)
                    return found;
            return null;
        }
        var word = Tiles.Select(t => Search(new List<Tile> { t })).First(p => p != null);
        return word.SelectMany(t => new[] { t.x, t.y }).ToArray();
    }

    protected static string Spell(int[] cells) =>
        string.Concat(Enumerable.Range(0, cells.Length / 2).Select(i => TileAt(cells[2 * i], cells[2 * i + 1]).letterText.text));

    // The active seat's clock stands until the press of that button, then runs.
    protected static void ClockStandsUntil(string button)
    {
        var seconds = Active.currentSeconds;
        Wait(1);
        Assert.Equal(seconds, Active.currentSeconds);
        Click(button);
        Wait(1);
        Assert.Null(Window);
        Assert.True(Active.currentSeconds < seconds);
    }

    // Lets the seat win the round: it passes its turns with a word, the others' time runs out.
    protected static void WinRound(Player winner)
    {
        int wins = winner.wins;
        StartRound();
        while (winner.wins == wins)
        {
            if (Active == winner)
                Host.Drag(FindWord());
            else if (Active != null)
                Active.currentSeconds = 0.05f;
            Wait(1.5f);
        }
    }
}
