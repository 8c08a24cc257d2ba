// Stand-in for the Unity player's main scene: builds, on the stand-in engine, the objects and
// components that the scripts find or reference, with their inspector values. Art is blank
// placeholders (named sprites).
using System;
using System.IO;
using System.Linq;
using LorleLia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build only adds objects, so it expects a fresh scene; Host.Start calls Engine.NewScene first.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Every built object goes through here: named, parented, placed at local x and y, and sized
    /// 100 by 100 unless other sizes are given.
    /// </summary>
    static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100) where T : Component, new() =>
        Obj(name, parent, x, y, width, height).AddComponent<T>();

    /// <summary>
    /// A sprite that has only a name, enough for code that assigns, swaps or compares sprites.
    /// </summary>
    static Sprite Art(string name) => new Sprite { name = name };

    static Image Img(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100)
    {
        var image = Add<Image>(name, parent, x, y, width, height);
        image.sprite = Art(name);
        return image;
    }

    /// <summary>
    /// Every button is 160 by 60 and carries an AuroraButton with an optional url. Localization and
    /// Monetization match buttons by these names, so renaming one cuts it off from them.
    /// </summary>
    static Button Btn(string name, Transform parent, float x, float y, string url = null)
    {
        var go = Obj(name, parent, x, y, 160, 60);
        go.AddComponent<Image>();
        go.AddComponent<AuroraButton>().url = url;
        return go.AddComponent<Button>();
    }

    /// <summary>
    /// UI.Refresh gathers objects whose names start with Window, so each window here must keep that
    /// prefix to be hidden at start and opened by name. The optional close button sits at the top
    /// right.
    /// </summary>
    static Transform Window(string name, Transform ui, bool closeButton = true)
    {
        var window = Obj(name, ui, 0, 0, 700, 1000).transform;
        if (closeButton)
            Btn("ButtonClose", window, 300, 450);
        return window;
    }

    /// <summary>
    /// Each seat is 180 by 200 at y 480 and has its own CanvasGroup. The speech bubble starts
    /// invisible at alpha 0, and four star sprites, stars0 to stars3, are handed over.
    /// </summary>
    static Player Seat(string name, Transform parent, float x)
    {
        var go = Obj(name, parent, x, 480, 180, 200);
        go.AddComponent<CanvasGroup>();
        var seat = go.AddComponent<Player>();
        seat.timeBar = Img("timeBar", go.transform, 0, -80, 153, 20);
        seat.speechBubble = Obj("speechBubble", go.transform, 0, 110);
        seat.speechBubble.AddComponent<CanvasGroup>().alpha = 0;
        seat.speechBubbleText = Add<Text>("speechBubbleText", seat.speechBubble.transform);
        seat.avatarImage = Img("avatarImage", go.transform);
        seat.playerBox = Img("playerBox", go.transform, 0, 0, 180, 200);
        seat.starsContainer = Img("starsContainer", go.transform, 0, -115).gameObject;
        seat.starImages = Enumerable.Range(0, 4).Select(i => Art("stars" + i)).ToArray();
        return seat;
    }

    public static void Build()
    {
        // The camera sits at z -10, in front of everything built at z 0.
        var camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<Scaler>();

        // Nothing is handed these two objects; au.game and au.save find them by type on first use.
        var game = new GameObject("GameData").AddComponent<GameData>();
        new GameObject("SaveData").AddComponent<SaveData>();
        var ui = new GameObject("UI").transform;

        // UI.HideFader finds this CanvasGroup by the name Fader.
        Add<CanvasGroup>("Fader", ui, 0, 0, Screen.width, Screen.height);

        var mainMenu = Obj("mainMenu", ui, 0, 0, Screen.width, Screen.height);
        mainMenu.AddComponent<CanvasGroup>();
        var store = "https://play.google.com/store/apps/details?id=game.wordtiles";
        // ButtonDonation is matched by Monetization and the three language buttons by
        // Localization. ButtonRate opens the store page through its url.
        Btn("ButtonSingle", mainMenu.transform, 0, 250);
        Btn("ButtonHotseat", mainMenu.transform, 0, 130);
        Btn("ButtonDonation", mainMenu.transform, 0, 10);
        Btn("ButtonRate", mainMenu.transform, 0, -110, store);
        Btn("ButtonEnglish", mainMenu.transform, -200, -230);
        Btn("ButtonHungarian", mainMenu.transform, 0, -230);
        Btn("ButtonGerman", mainMenu.transform, 200, -230);

        var background = Img("background", ui, 0, -260, Screen.width, Screen.height).gameObject;

        // The hotseat view, one screen in size, starts 1024 units below the centre.
        var hotseat = Obj("hotseat", ui, 0, -1024, Screen.width, Screen.height);
        hotseat.AddComponent<CanvasGroup>();
        var h = hotseat.transform;
        // Four human seats sit 200 apart from x -300 to 300; the CPU seat takes the same spot as
        // the fourth.
        var players = new[] { Seat("Player1", h, -300), Seat("Player2", h, -100), Seat("Player3", h, 100), Seat("Player4", h, 300) };
        var cpuPlayer = Seat("PlayerCPU", h, 300);
        cpuPlayer.gameObject.AddComponent<CPU>();
        Btn("ButtonPause", h, -320, 330);
        Btn("ButtonHint", h, 300, -560);
        // Monetization answers ButtonVideoAd with a rewarded video.
        Btn("ButtonVideoAd", h, 100, -560);
        var themeTextBoard = Add<Text>("themeTextBoard", h, 0, 300, 600, 60);
        var grid = Obj("Grid", h, 0, -120, 600, 600);
        Obj("Star", grid.transform);
        var winStar = Img("winStar", h, 0, 620);
        var starBurst = Add<ParticleSystem>("starBurst", h, 0, 620);

        var opponentWindow = Window("WindowOpponents", ui);
        var scrollView = (RectTransform)Obj("scrollView", opponentWindow, 0, 0, 700, 800).transform;
        var content = (RectTransform)Obj("content", scrollView, 0, 0, 700, 400).transform;
        // Three listings sit 150 apart from y -100 (at -100, -250 and -400) with difficulty 0, 2
        // and 4. Each key names the picture sprite and, as opponent_KEY_name, _desc and _wiki, the
        // string ids.
        var opponents = new[] { ("shakespeare", 0f), ("goethe", 2f), ("petofi", 4f) }.Select((o, i) =>
        {
            var listing = Obj("Opponent" + (i + 1), content, 0, -100 - 150 * i, 600, 140).AddComponent<OpponentListing>();
            listing.difficulty = o.Item2;
            listing.picture = Img("picture", listing.transform);
            listing.picture.sprite = Art(o.Item1);
            listing.whoPicture = Img("whoPicture", listing.transform);
            listing.langNameId = "opponent_" + o.Item1 + "_name";
            listing.langDescId = "opponent_" + o.Item1 + "_desc";
            listing.langWikiId = "opponent_" + o.Item1 + "_wiki";
            // All three select buttons share one name; Host tells them apart by parent, as in
            // Opponent2/ButtonOpponent.
            listing.selectButton = Btn("ButtonOpponent", listing.transform, 150, 0);
            return listing;
        }).ToArray();

        var details = Window("WindowOpponentDetails", ui);
        var opponentWindowTitle = Add<Text>("title", details, 0, 400);
        var opponentWindowImage = Img("picture", details, 0, 200);
        var opponentWindowDesc = Add<Text>("description", details, 0, 0);
        var opponentWindowStartButton = Btn("ButtonStartSingle", details, 0, -300);
        // The controller gets the wiki button's AuroraButton, the component that holds url, rather
        // than its Button.
        var opponentWindowWikiButton = Btn("ButtonWiki", details, 0, -150).GetComponent<AuroraButton>();

        var selectPlayers = Window("WindowSelectPlayers", ui);
        // ButtonPlayers2 to ButtonPlayers4 sit at y 0, -150 and -300.
        for (int i = 2; i <= 4; i++)
            Btn("ButtonPlayers" + i, selectPlayers, 0, 300 - 150 * i);

        // No close button: the shuffle, pause, rules and game-over windows are left only through
        // the buttons placed in them.
        var shuffle = Window("WindowShuffle", ui, false);
        var themeLabel = Add<Text>("themeLabel", shuffle, 0, 300);
        var themeImage = Img("themeImage", shuffle, 0, 100);
        // ButtonStartRound sits inside this CanvasGroup, so turning its interactable off drops the
        // button from Host's pressable list.
        var startRoundButton = Add<CanvasGroup>("startRoundButton", shuffle, 0, -300);
        Btn("ButtonStartRound", startRoundButton.transform, 0, 0);

        var pause = Window("WindowPause", ui, false);
        Btn("ButtonResume", pause, 0, 100);
        Btn("ButtonExit", pause, 0, -100);
        // The rules window holds only a ButtonResume. The opinion window gets a close button and a
        // second ButtonRate with the store url.
        Btn("ButtonResume", Window("WindowRules", ui, false), 0, -300);
        Btn("ButtonRate", Window("WindowOpinion", ui), 0, -100, store);

        var gameOver = Window("WindowGameOverHotseat", ui, false);
        var winnerImage = Img("winnerImage", gameOver, 0, 300);
        var winnerText = Add<Text>("winnerText", gameOver, 0, 50);
        Btn("ButtonNewGame", gameOver, -150, -300);
        Btn("ButtonExit", gameOver, 150, -300);

        // UI.ShowMessage fills the children named title and text.
        var message = Window("WindowMessage", ui);
        Add<Text>("title", message, 0, 300);
        Add<Text>("text", message, 0, 0);

        // The tile template is built outside UI and handed over as the tile prefab below. Its 110
        // by 110 collider matches its size.
        var tile = new GameObject("Tile");
        var tileImage = tile.AddComponent<Image>();
        var t = tile.AddComponent<Tile>();
        tile.AddComponent<BoxCollider2D>().size = new Vector2(110, 110);
        ((RectTransform)tile.transform).sizeDelta = new Vector2(110, 110);
        t.image = tileImage;
        t.letterText = Add<Text>("letterText", tile.transform);
        t.shine = Obj("shine", tile.transform);
        t.snowBlast = Add<ParticleSystem>("snowBlast", tile.transform);
        // The image and the Tile's normal sprite share one sprite; the pressed sprite is separate.
        t.sprite = tileImage.sprite = Art("tile");
        t.spritePressed = Art("tilePressed");

        // The game starts at the main menu on a 5 by 5 grid; tileDistance 120 is larger than the
        // 110-unit tile size.
        game.secondsPerLife = 60;
        game.hintAfterSeconds = 15;
        game.pauseOnTurn = 1;
        game.tileColor = new Color(0.95f, 0.93f, 0.85f);
        game.tileColorHighlighted = new Color(0.2f, 0.25f, 0.4f);
        game.gameType = GameType.MainMenu;
        game.columns = 5;
        game.rows = 5;
        game.tileDistance = 120;
        game.preFilterWords = true;
        game.tilePrefab = Engine.MakeAsset(tile);
        // Each .txt file in Data/Words is one word list. The text before the first underscore is
        // its language and the rest is its locName, so en_animals.txt gives language en and list
        // animals. File names are sorted ordinally before grouping, and every name needs an
        // underscore after the language.
        game.langWordlists = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "Words"), "*.txt").OrderBy(f => f, StringComparer.Ordinal)
            .Select(f => Path.GetFileNameWithoutExtension(f)).GroupBy(n => n.Split('_')[0])
            .Select(lang => new LangWordList
            {
                langName = lang.Key,
                lists = lang.Select(n => new WordList
                {
                    locName = n.Substring(lang.Key.Length + 1),
                    wordListAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Words", n + ".txt"))) { name = n },
                    sprite = Art(n),
                }).ToList(),
            }).ToList();

        var controller = new GameObject("MainSceneController").AddComponent<MainSceneController>();
        controller.mainMenu = mainMenu;
        controller.hotseat = hotseat;
        controller.background = background;
        controller.winStar = winStar.gameObject;
        controller.starBurst = starBurst;
        controller.winnerImage = winnerImage;
        controller.winnerText = winnerText;
        controller.themeTextBoard = themeTextBoard;
        controller.themeImage = themeImage;
        controller.themeLabel = themeLabel;
        controller.startRoundButton = startRoundButton;
        // players holds only the four human seats; the CPU seat is passed separately as cpuPlayer.
        controller.players = players;
        controller.cpuPlayer = cpuPlayer;
        controller.opponents = opponents;
        controller.opponentWindowTitle = opponentWindowTitle;
        controller.opponentWindowImage = opponentWindowImage;
        controller.opponentWindowDesc = opponentWindowDesc;
        controller.opponentWindowStartButton = opponentWindowStartButton;
        controller.opponentWindowWikiButton = opponentWindowWikiButton;
        controller.scrollView = scrollView;
        controller.content = content;

        // Each system is its own object; its Start collects matching entities from the scene,
        // including the objects built above.
        new GameObject("AnalyticsController").AddComponent<AnalyticsController>();
        new GameObject("Motions").AddComponent<Motions>();
        new GameObject("SystemTile").AddComponent<SystemTile>();
        new GameObject("SystemPlayer").AddComponent<SystemPlayer>();
        new GameObject("SystemActivePlayer").AddComponent<SystemActivePlayer>();
        new GameObject("SystemActiveCPU").AddComponent<SystemActiveCPU>();

        // The grid tool gets a plain Image square as its prefab and a 3 by 2 size, which Host's
        // gridtool command generates or clears.
        var square = new GameObject("Square");
        square.AddComponent<Image>();
        var gridTool = new GameObject("GridTool").AddComponent<GridInspectorExtend>();
        gridTool.squarePrefab = Engine.MakeAsset(square);
        gridTool.columnsToGenerate = 3;
        gridTool.rowsToGenerate = 2;
    }
}
