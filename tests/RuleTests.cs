/*
 * Checks the board rules that the jobs depend on, partly by reading SystemTile's private
 * gridWords, gridLetters and topWords fields through reflection. Board fetches such a field from
 * the SystemTile in the scene. Cells flattens letters into the x, y pairs that Host.Drag and
 * FindWord use, and Placed looks up a placed word by its text. Several tests write a list into
 * dataPath or change switches in au.game before StartGame, which builds the board from them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorleLia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The rules that the jobs rest on.
public class RuleTests : Game
{
    /// <summary>
    /// If no field has this name, GetField returns null and the GetValue call throws, so renaming a
    /// field of SystemTile breaks these tests at run time.
    /// </summary>
    static T Board<T>(string field) => (T)typeof(SystemTile).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .GetValue(Object.FindObjectOfType<SystemTile>());

    /// <summary>
    /// Letters at (0,0) and (1,0) give [0, 0, 1, 0].
    /// </summary>
    static int[] Cells(IEnumerable<Letter> letters) => letters.SelectMany(l => new[] { l.x, l.y }).ToArray();

    /// <summary>
    /// First throws if no placed word has this text.
    /// </summary>
    static Word Placed(string word) => Board<List<Word>>("gridWords").First(w => w.ToString() == word);

    [Fact]
    public void CornersAreCountedWhereTheWordTurns()
    {
        // A corner is a change from x steps to y steps: the word abcd moves along x and then along
        // y, so it has one corner.
        var straight = new Word { letters = { new Letter(0, 0, "a"), new Letter(1, 0, "b"), new Letter(2, 0, "c") } };
        var turned = new Word { letters = { new Letter(0, 0, "a"), new Letter(1, 0, "b"), new Letter(1, 1, "c"), new Letter(1, 2, "d") } };
        Assert.Equal(0, straight.GetCorners());
        Assert.Equal(1, turned.GetCorners());
    }

    [Fact]
    public void EveryShippedListGeneratesFullBoardsOfItsWords()
    {
        // Publishing ThemeShuffled rebuilds the board without starting a game, so five boards are
        // made for each corner limit, language and list; \w also accepts Hungarian letters.
        foreach (int corners in new[] { 1, 2 })
        foreach (var lang in au.game.langWordlists)
            for (int index = 0; index < lang.lists.Count; index++)
                for (int board = 0; board < 5; board++)
                {
                    au.game.maxCorners = corners;
                    au.loc.currentLang = lang.langName;
                    au.bus.Publish(new ThemeShuffled { index = index });
                    Assert.All(Tiles, t => Assert.Matches("^\\w$", t.letterText.text));
                    Assert.All(Board<List<Word>>("gridWords"), w =>
                    {
                        Assert.Contains(w.ToString(), Words(lang.lists[index]));
                        Assert.InRange(w.GetCorners(), 0, au.game.maxCorners);
                        // No step may go back in x or in y.
                        Assert.All(w.letters.Zip(w.letters.Skip(1)), step => Assert.True(step.Second.x >= step.First.x && step.Second.y >= step.First.y, "reading order"));
                    });
                }
    }

    [Fact]
    public void SelectionIgnoresTilesThatAreNoNeighboursAndDraggingBackUndoes()
    {
        StartGame(2);
        StartRound();
        var first = Active;
        var word = FindWord();
        // far is more than one step from both of the word's first two tiles, so entering it
        // mid-drag is ignored and the word still counts.
        var far = Tiles.First(t => System.Math.Abs(t.x - word[0]) + System.Math.Abs(t.y - word[1]) > 1 && System.Math.Abs(t.x - word[2]) + System.Math.Abs(t.y - word[3]) > 1);
        Host.Drag(new[] { word[0], word[1], far.x, far.y }.Concat(word.Skip(2)).ToArray());
        Wait(1.5f);
        Assert.Equal(1, first.wordsFound);

        var second = Active;
        word = FindWord();
        // The last tile is word[^2], word[^1]. aside is a neighbour outside the word, and dragging
        // onto it and back to the last tile undoes the step.
        int x = word[^2], y = word[^1];
        var aside = new[] { (x + 1, y), (x - 1, y), (x, y + 1), (x, y - 1) }
            .First(c => TileAt(c.Item1, c.Item2) != null && !Enumerable.Range(0, word.Length / 2).Any(i => word[2 * i] == c.Item1 && word[2 * i + 1] == c.Item2));
        Host.Drag(word.Concat(new[] { aside.Item1, aside.Item2, x, y }).ToArray());
        Wait(1.5f);
        Assert.Equal(1, second.wordsFound);
    }

    [Fact]
    public void WordsAcrossPlacedWordsAreReplacedAndWordsWithAWordAsRestSplit()
    {
        var words = QxzWords
            .Concat(new[] { "sun", "flower", "sunflower" }).ToArray();
        File.WriteAllLines(Path.Combine(dataPath, "en_Animals.txt"), words);
        // insertWord places sunflower on the board. Pre-filtering is off so that sunflower, which
        // holds both sun and flower, stays in the list.
        au.game.preFilterWords = false;
        au.game.insertWord = "sunflower";
        StartGame(2);
        StartRound();
        // Finding sun, the first three letters, must leave the other six tiles as the placed word
        // flower, built from the same Letter objects.
        var flower = Placed("sunflower").letters.Skip(3).ToList();
        Host.Drag(Cells(Placed("sunflower").letters.Take(3)));
        Wait(1.5f);
        Assert.Equal("FLOWER", string.Concat(flower.Select(l => TileAt(l.x, l.y).letterText.text)));
        Assert.Same(Placed("flower").letters[0], flower[0]);

        var grid = Board<Letter[,]>("gridLetters");
        var across = FindWord();
        // Words lying inside a single placed word are dragged away until FindWord offers one that
        // covers tiles of two or more words, with at most 20 tries.
        for (int tries = 0; Enumerable.Range(0, across.Length / 2).Select(i => grid[across[2 * i], across[2 * i + 1]].word).Distinct().Count() == 1; tries++)
        {
            Assert.True(tries < 20);
            Host.Drag(across);
            Wait(1.5f);
            grid = Board<Letter[,]>("gridLetters");
            across = FindWord();
        }
        var dragged = Spell(across).ToLower();
        Host.Drag(across);
        Wait(1.5f);
        // Such a word is replaced: the last placed word takes the same cells with another list
        // word of the same length, and every top word still spells what its tiles show.
        var replacement = Board<List<Word>>("gridWords").Last();
        Assert.Equal(across, Cells(replacement.letters));
        Assert.NotEqual(dragged, replacement.ToString());
        Assert.Equal(dragged.Length, replacement.ToString().Length);
        Assert.Contains(replacement.ToString(), words);
        Assert.All(Board<List<Word>>("topWords"), w => Assert.Equal(w.ToString().ToUpper(), Spell(Cells(w.letters))));
    }

    [Fact]
    public void TurnsSkipSeatsThatAreOut()
    {
        StartGame(3);
        StartRound();
        // The test orders the seats by name, and the next seat has no time left, so a found word
        // must pass the turn to the seat after it.
        var seats = Object.FindObjectsOfType<Player>().OrderBy(p => p.name).ToList();
        int active = seats.IndexOf(Active);
        seats[(active + 1) % 3].currentSeconds = 0;
        Host.Drag(FindWord());
        Wait(1.5f);
        Assert.Equal(seats[(active + 2) % 3], Active);
    }

    [Fact]
    public void OpinionWindowOpensOnTheTwelfthRoundAndItsClosingRunsTheClock()
    {
        // With eleven rounds played, the next round is the twelfth, and it opens the opinion
        // window instead of the rules window.
        au.save.roundsPlayed = 11;
        StartGame(2);
        Click("ButtonStartRound");
        Wait(1);
        Assert.Equal("WindowOpinion", Window);
        ClockStandsUntil("WindowOpinion/ButtonClose");
    }

    [Fact]
    public void GeneratorDropsWordsHoldingAShorterOneAndTheCheckWarnsOfLonelyLengths()
    {
        var words = QxzWords;
        // qxqzxz must be reported as removed. Food holds cat and dog at three letters but only
        // horse at five, so only the length 5 is flagged.
        File.WriteAllLines(Path.Combine(dataPath, "en_Animals.txt"), words.Append("qxqzxz"));
        au.game.checkDictionaryErrors = true;
        au.game.langWordlists.Single(l => l.langName == "en").lists[1].wordListAsset = new TextAsset("cat\ndog\nhorse\n") { name = "en_Food" };
        var output = Output(() => StartGame(2));
        Assert.Contains("REMOVED: qxqzxz, \n", output);
        Assert.Contains("ALERT! en - Food:  5 letters", output);
        Assert.DoesNotContain("ALERT! en - Food:  3 letters", output);
    }
}
