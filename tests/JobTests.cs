/*
 * Plays each job as a user would, through the Game base class. Tests click named buttons, drag
 * across tile coordinates and wait in game seconds, then assert on the open window, on seat state
 * and on the captured console output. Most tests call StartGame with a seat count and then
 * StartRound, and read the seat whose turn it is through Active. A count of 1 gives a single game
 * against the CPU, and a larger count gives a hotseat game. Values in au.save and au.game are set
 * before the click that reads them. Static switches such as Store.paid and Advertisement.skipped
 * last beyond one test, so finally blocks reset them.
 */
using System.IO;
using System.Linq;
using LorleLia;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// One test a job of shared/JOBS.md, played through the host.
public class JobTests : Game
{
    [Fact]
    public void SceneFadesInWithCameraSizeFromScaler()
    {
        // GameObject.Find returns only active objects, so null means the fader is gone or disabled
        // one second after the scene starts.
        Wait(1);
        Assert.Null(GameObject.Find("Fader"));
        Assert.Null(Window);
        // The orthographic size follows the aspect ratio: at an aspect of 2 the expected size is
        // 192.
        Assert.Equal(384f / Camera.main.aspect, Camera.main.orthographicSize);
        Click("ButtonHotseat");
        Wait(0.5f);
        Assert.Equal("WindowSelectPlayers", Window);
    }

    [Fact]
    public void OpponentsUpToLevelIndexCanBeChosenAndShowTheirDetails()
    {
        // A levelIndex of 1 leaves the first two listings selectable and locks the third, which
        // shows its who-picture instead.
        au.save.levelIndex = 1;
        Click("ButtonSingle");
        Wait(1);
        Assert.Equal("WindowOpponents", Window);
        var opponents = Object.FindObjectsOfType<OpponentListing>();
        Assert.Equal(new[] { true, true, false }, opponents.Select(o => o.selectButton.interactable));
        Assert.Equal(new[] { false, false, true }, opponents.Select(o => o.whoPicture.gameObject.activeSelf));

        Click("Opponent2/ButtonOpponent");
        Wait(1);
        Assert.Equal("WindowOpponentDetails", Window);
        Assert.Equal("Johann Wolfgang von Goethe", Get<Text>("title").text);
        Assert.Equal("German poet and writer.", Get<Text>("description").text);
        Assert.Equal("goethe", Get<Image>("picture").sprite.name);
        Assert.True(Get<Button>("ButtonStartSingle").gameObject.activeInHierarchy);
        // Output captures what the click writes, so opening the link is checked through its log
        // line rather than a browser.
        Assert.Contains("OpenURL: https://en.wikipedia.org/wiki/Johann_Wolfgang_von_Goethe", Output(() => Click("ButtonWiki")));
    }

    [Fact]
    public void SingleGameSeatsTheHumanAndTheCpu()
    {
        // StartGame runs inside Output so that the analytics line written while the seats are set
        // up is captured.
        var output = Output(() => StartGame(1));
        Assert.Equal(new[] { "Player1", "PlayerCPU" }, Object.FindObjectsOfType<Player>().Select(p => p.name));
        Assert.Equal(GameType.Single, au.game.gameType);
        Assert.Equal("shakespeare", Seat("PlayerCPU").avatarImage.sprite.name);
        Assert.Contains("Analytics event: single player started", output);
    }

    [Fact]
    public void HotseatGameSeatsTheChosenNumberOfPlayers()
    {
        var output = Output(() => StartGame(3));
        Assert.Equal(new[] { "Player1", "Player2", "Player3" }, Object.FindObjectsOfType<Player>().Select(p => p.name));
        Assert.Equal(GameType.Hotseat, au.game.gameType);
        Assert.Contains("Analytics event: hotseat game started", output);
    }

    [Fact]
    public void RoundSetUpFillsTheBoardFromTheShuffledThemeAndGivesOneSeatTheTurn()
    {
        StartGame(1);
        // No language was switched, so the theme label must match one of the English list names.
        Assert.All(Tiles, t => Assert.Matches("^[A-Z]$", t.letterText.text));
        Assert.Contains(Get<Text>("themeLabel").text, au.game.langWordlists.Single(l => l.langName == "en").lists.Select(l => l.locName));
        // Each clock starts at 60 seconds and must still read 60 after the round starts, while the
        // rules window is open.
        Assert.All(Object.FindObjectsOfType<Player>(), p => Assert.Equal(60, p.currentSeconds));
        Click("ButtonStartRound");
        Wait(1);
        Assert.NotNull(Active);
        Assert.Equal("WindowRules", Window);
        Assert.Equal(60, Active.currentSeconds);
        ClockStandsUntil("ButtonResume");
    }

    [Fact]
    public void FindingAWordPassesTheTurnAndUnknownWordsAndSingleTilesDoNot()
    {
        StartGame(2);
        StartRound();
        var seat = Active;
        // A drag of one x, y pair is a single tile, which neither passes the turn nor writes to
        // the speech bubble.
        Host.Drag(0, 0);
        Wait(1);
        Assert.Equal(seat, Active);
        Assert.Equal("", seat.speechBubbleText.text);

        // FindWord returns a placed word as flat x, y pairs, so the first four entries are its
        // first two tiles; that prefix is shown with " ???" and counts nothing.
        var word = FindWord();
        int[] wrong = { word[0], word[1], word[2], word[3] };
        Host.Drag(wrong);
        Wait(1);
        Assert.Equal(Spell(wrong) + " ???", seat.speechBubbleText.text);
        Assert.Equal(seat, Active);
        Assert.Equal(0, seat.wordsFound);

        // The word is spelled before the drag because the tiles of a found word get new letters
        // afterwards.
        var spelled = Spell(word);
        Host.Drag(word);
        Wait(1);
        Assert.Equal(spelled, seat.speechBubbleText.text);
        Assert.Equal(1, seat.wordsFound);
        Assert.NotEqual(seat, Active);
        Assert.All(Tiles, t => Assert.Matches("^[A-Z]$", t.letterText.text));
    }

    [Fact]
    public void OnlyTheActiveClockRunsAndTheLastSeatWithTimeWins()
    {
        StartGame(2);
        StartRound();
        var seat = Active;
        var other = Object.FindObjectsOfType<Player>().Single(p => p != seat);
        // After two seconds only the active clock has dropped, to between 57 and 59 to allow for
        // frame timing.
        Wait(2);
        Assert.InRange(seat.currentSeconds, 57, 59);
        Assert.Equal(60, other.currentSeconds);
        Assert.True(Get<Image>("timeBar").rectTransform.sizeDelta.x < 153 || other.timeBar.rectTransform.sizeDelta.x < 153);
        // Half a second left runs out within the four-second wait, and the round goes to the other
        // seat.
        seat.currentSeconds = 0.5f;
        Wait(4);
        Assert.Equal(1, other.wins);
        Assert.Equal(0, seat.wins);
    }

    [Fact]
    public void CpuFindsAWordOnItsTurn()
    {
        StartGame(1);
        StartRound();
        var cpu = Seat("PlayerCPU");
        // If the human moves first, finding a word hands the turn to the CPU, which then has ten
        // seconds to find a word before the turn returns to the human.
        if (Active != cpu)
            Host.Drag(FindWord());
        WaitFor(() => cpu.wordsFound == 1, 10);
        WaitFor(() => Active == Seat("Player1"), 2);
    }

    [Fact]
    public void HintBouncesTheTilesOfAWord()
    {
        StartGame(2);
        StartRound();
        // Resting heights are stored by tile index, so the hint shows as some tile rising more
        // than one unit and every tile settling back within 1.5 seconds.
        var rest = Tiles.Select(t => t.transform.position.y).ToArray();
        Click("ButtonHint");
        Wait(0.1f);
        Assert.Contains(Tiles, t => t.transform.position.y > rest[System.Array.IndexOf(Tiles, t)] + 1);
        Wait(1.5f);
        Assert.Equal(rest, Tiles.Select(t => t.transform.position.y));
    }

    [Fact]
    public void PauseStopsTheClockUntilPressedAgain()
    {
        StartGame(2);
        StartRound();
        // The same button opens the pause window and, pressed again, resumes.
        Click("ButtonPause");
        Wait(0.5f);
        Assert.Equal("WindowPause", Window);
        ClockStandsUntil("ButtonPause");
    }

    [Fact]
    public void ThreeWonRoundsWinTheGameAndUnlockTheNextOpponent()
    {
        StartGame(1);
        var human = Seat("Player1");
        // Three won rounds end the game. Single play also ends in WindowGameOverHotseat, whose
        // winner text lists the human's statistics.
        for (int round = 0; round < 3; round++)
            WinRound(human);
        WaitFor(() => Window == "WindowGameOverHotseat", 5);
        Wait(0.5f);
        Assert.Equal($"Words found: {human.wordsFound}\nLetters: {human.totalLetters}\nHints: {human.hints}", Get<Text>("winnerText").text);
        Assert.Equal(1, au.save.levelIndex);

        // A new game clears the wins. Exiting from pause returns to the opponent list, where the
        // second listing has now become selectable.
        Click("ButtonNewGame");
        Wait(1);
        Assert.All(Object.FindObjectsOfType<Player>(), p => Assert.Equal(0, p.wins));
        StartRound();
        Click("ButtonPause");
        Wait(0.5f);
        Click("ButtonExit");
        WaitFor(() => Window == "WindowOpponents", 5);
        Wait(3);
        Assert.True(Object.FindObjectsOfType<OpponentListing>()[1].selectButton.interactable);
    }

    [Fact]
    public void HungarianSwitchesTextsAndWordLists()
    {
        // The language switch applies at once to translations, and to the word lists of the next
        // game.
        Click("ButtonHungarian");
        Assert.Equal("Tippek", au.loc.Translate("stat_hints"));
        StartGame(2);
        Assert.Equal("hu", au.game.currentLangWordList.langName);
        Assert.Contains(Theme, au.game.langWordlists.Single(l => l.langName == "hu").lists);
    }

    [Fact]
    public void SaveDataSurvivesARestart()
    {
        StartGame(2);
        // Restarting the host reloads the save, so the hotseat game and its one round must both
        // still be counted, although StartRound was never called.
        Engine.Quit();
        Host.Start();
        Assert.Equal(1, au.save.hotseatGamesPlayed);
        Assert.Equal(1, au.save.roundsPlayed);
    }

    [Fact]
    public void DonationAndRatingReachTheStoreAndTheAnalytics()
    {
        Wait(1);
        // Without a payment, the donation click logs only its start and opens no window; rating
        // logs its event and opens the store page.
        var output = Output(() => { Click("ButtonDonation"); Wait(1); Click("ButtonRate"); });
        Assert.Contains("Analytics event: donation inited", output);
        Assert.Contains("Analytics event: rating inited", output);
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=game.wordtiles", output);
        Assert.DoesNotContain("donation finished", output);
        Assert.Null(Window);

        // Store.paid makes the purchase succeed, and the finally block clears it even if a click
        // throws. The transaction line is matched only up to "donation-".
        Store.paid = true;
        try { output = Output(() => { Click("ButtonDonation"); Wait(1); }); }
        finally { Store.paid = false; }
        Assert.Contains("Analytics transaction: donation 0.99 USD donation-", output);
        Assert.Contains("Analytics event: donation finished", output);
        Assert.Equal("WindowMessage", Window);
        Assert.Equal("Thank you!", Get<Text>("title").text);
    }

    [Fact]
    public void WatchedVideoGivesTheHumanThirtySeconds()
    {
        StartGame(1);
        StartRound();
        var human = Seat("Player1");
        // A skipped video gives nothing, so the clock is still above 50; a watched one sets the
        // human's clock to 30 seconds, down from whatever was left.
        Advertisement.skipped = true;
        try { Click("ButtonVideoAd"); Wait(0.5f); }
        finally { Advertisement.skipped = false; }
        Assert.True(human.currentSeconds > 50);
        Click("ButtonVideoAd");
        Wait(0.5f);
        Assert.InRange(human.currentSeconds, 29, 30);
    }

    [Fact]
    public void WordListInThePersistentFolderReplacesTheShippedOne()
    {
        // A file of the same name in dataPath overrides the shipped Animals list; since it holds
        // only QxzWords, every tile must show Q, X or Z.
        var words = QxzWords;
        File.WriteAllText(Path.Combine(dataPath, "en_Animals.txt"), string.Join("\n", words));
        StartGame(2);
        Assert.All(Tiles, t => Assert.Contains(t.letterText.text, new[] { "Q", "X", "Z" }));
    }

    [Fact]
    public void GridToolLaysOutAndClearsSquares()
    {
        // generate lays out three columns in two rows, x rising and y falling, and clear empties
        // the list again.
        Assert.Equal("squares: (0, 0, 0) (1, 0, 0) (2, 0, 0) (0, -1, 0) (1, -1, 0) (2, -1, 0)", Host.Execute("gridtool generate"));
        Assert.Equal("squares: ", Host.Execute("gridtool clear"));
    }
}
