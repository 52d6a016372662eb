// The start: a console program that does the engine's part for the scripts of src/, on the
// stand-ins of stubs/, and no more. It fills the assets with blank placeholders, builds the scene's
// objects in code, turns typed commands into touches, clicks and keys, and prints the screen as
// text. `dotnet run --project example` starts the game, `-- debug` the debug panel.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Set only by build_pages, so it stays null in the debug scene; Screen and the start command
    /// depend on that.
    /// </summary>
    public static GameUI GameUI;
    public static GameRuntime Runtime;
    /// <summary>
    /// One grid per level, at index level - 1, indexed [row, column] with row 0 at the top; swipe
    /// reads these grids to find cells and draw prints them.
    /// </summary>
    public static readonly NumberItem[][,] Cells = new NumberItem[3][,];
    /// <summary>
    /// The same array becomes Maps.MapObjects, so the level whose map object is active is the level
    /// in play; swipe and Screen find it through activeSelf.
    /// </summary>
    static readonly GameObject[] maps = new GameObject[3];
    /// <summary>
    /// Screen looks these names up with GameObject.Find, which finds only objects active in the
    /// hierarchy, so the markers line lists only what is currently shown.
    /// </summary>
    static readonly string[] markers = { "GameOverNewBest", "RevokeTime_1", "RevokeTime_0", "MusicOff" };
    static GameObject scene;

    public static void Main(string[] args)
    {
        Load(args.Contains("debug"));
        Console.Write(Screen());
        // The loop stops at the end of input, or once a command has made the game call
        // Application.Quit; no screen is printed after a quit.
        for (string line; !Application.HasQuit && (line = Console.ReadLine()) != null;)
        {
            Command(line);
            if (!Application.HasQuit)
                Console.Write(Screen());
        }
    }

    /// <summary>Starts the program afresh: the assets, the loader, then the game or the debug scene.</summary>
    public static void Load(bool debug)
    {
        // Clears every object, coroutine, asset, input and the quit flag, so Load can run again in
        // the same process and start from nothing.
        Engine.Reset();
        GameUI = null;
        // Each digit sprite is named by its digit, and draw prints that name for a cell.
        for (int i = 0; i < 10; i++)
            Resources.Add("Numbers/" + i, new Sprite { name = i.ToString() });
        foreach (string name in new[] { "Num", "Num_1", "Num_2", "Num_3", "Num_4", "Map" })
            Resources.Add("Material/" + name, new Material { name = name });
        // Registered while inactive, so its components get no Awake, and GameObject.Find and the
        // frames never see it.
        var effects = new GameObject("NumEffects", typeof(SpriteRenderer), typeof(NumberItemEffects));
        effects.SetActive(false);
        Resources.Add("NumEffects", effects);
        // This object sits at the root and is active, so each component wakes as soon as it is
        // added, before the scene below exists.
        new GameObject("AssetsInitializer", typeof(AssetsInitializer));

        // The scene is built inactive and made active at once, as a scene load does.
        scene = new GameObject("Scene");
        // Kept inactive while it is built, so components added under it get no Awake or OnEnable
        // until every field has been filled; activating it at the end of Load wakes them all
        // together.
        scene.SetActive(false);
        // swipe converts cell positions to pixels with this size, and Screen prints the size the
        // camera has when it draws.
        make("Main Camera", scene.transform, typeof(Camera)).GetComponent<Camera>().orthographicSize = 6.5f;
        GameObject board = make("GameRuntime", scene.transform, typeof(GameRuntime), typeof(Maps), typeof(CameraSize));
        Runtime = board.GetComponent<GameRuntime>();
        // Disabled unless the debug panel is built, so without the panel it gets no Start or
        // Update until something enables it.
        Runtime.enabled = debug;
        Maps map_list = board.GetComponent<Maps>();
        map_list.MapObjects = maps;
        // Each entry is the Nums parent that build_map returns, at index level - 1.
        map_list.MapNums = new Transform[3];
        for (int level = 1; level <= 3; level++)
            map_list.MapNums[level - 1] = build_map(level, board.transform);
        // NumberItem.Awake looks this object up by name, and cells only wake when their map is
        // shown, so it must be live by then.
        make("ScaleAnimConstraint", scene.transform);
        Groups groups = make("Groups", scene.transform, typeof(Groups)).GetComponent<Groups>();
        // Four inactive objects for each pool; Groups takes them in turn.
        groups.MapEffects = pool("MapEffect", groups.transform);
        groups.CarryEffects = pool("CarryEffect", groups.transform);
        Runtime.Groups = groups;
        if (debug)
            build_panel();
        else
            build_pages();
        // Awake then OnEnable run through the tree, parents first, in the order the children were
        // added; the maps stay inactive, so no cell wakes here.
        scene.SetActive(true);
        // 1.5 s is 90 frames, enough for Start, the first Updates and any short coroutines to run
        // before the first screen is printed.
        frames(1.5f);
    }

    /// <summary>Level 1 is 6 x 6 cells, level 2 5 x 5 and level 3 4 x 4, a cell a world unit wide.</summary>
    static Transform build_map(int level, Transform board)
    {
        int n = 7 - level;
        maps[level - 1] = make("Map" + level, board);
        maps[level - 1].SetActive(false);
        Transform nums = make("Nums", maps[level - 1].transform).transform;
        // The grid is also stored in Cells, so swipe and draw reach the same NumberItem objects
        // that the game links together.
        NumberItem[,] cells = Cells[level - 1] = new NumberItem[n, n];
        for (int r = 0; r < n; r++)
        {
            for (int c = 0; c < n; c++)
            {
                GameObject cell = make("Num", nums, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(NumberItem));
                // A raycast hits the box only when bit 6 (value 64) is set in its layer mask.
                cell.layer = 6;
                // Centres the grid on the origin with a spacing of 1.1. For n = 6, column 0 has x
                // = (0 - 2.5) * 1.1 = -2.75 and column 5 has x = 2.75; row 0 has y = 2.75 and is
                // the top row. The boxes are 1 wide, so a point in the 0.1 gaps hits no cell.
                cell.transform.position = new Vector3((c - (n - 1) / 2f) * 1.1f, ((n - 1) / 2f - r) * 1.1f, 0);
                // Read when the cell is made, so the cell takes whatever AssetsInitializer holds
                // at that moment.
                cell.GetComponent<SpriteRenderer>().material = AssetsInitializer.Move_0;
                NumberItem item = cells[r, c] = cell.GetComponent<NumberItem>();
                // Each bar starts with an x scale of 0, which up() counts as down.
                item.UpObsScale = bar("Up", cell);
                item.DownObsScale = bar("Down", cell);
                item.LeftObsScale = bar("Left", cell);
                item.RightObsScale = bar("Right", cell);
            }
        }
        // A second pass, because every cell must exist before a neighbour can be linked; a cell on
        // an edge gets null on that side.
        for (int r = 0; r < n; r++)
        {
            for (int c = 0; c < n; c++)
            {
                cells[r, c].UpNum = r > 0 ? cells[r - 1, c] : null;
                cells[r, c].DownNum = r < n - 1 ? cells[r + 1, c] : null;
                cells[r, c].LeftNum = c > 0 ? cells[r, c - 1] : null;
                cells[r, c].RightNum = c < n - 1 ? cells[r, c + 1] : null;
            }
        }
        return nums;
    }

    static void build_pages()
    {
        GameObject canvas = make("Canvas", scene.transform, typeof(GameUI), typeof(MobileBack));
        GameUI = canvas.GetComponent<GameUI>();
        GameUI.GameRuntime = Runtime;
        GameUI.Mask = make("Mask", canvas.transform, typeof(Image)).GetComponent<Image>();
        GameUI.PauseOff = new Sprite { name = "PauseOff" };
        GameUI.PauseOn = new Sprite { name = "PauseOn" };

        // Only the start page begins shown; page() makes the other pages transparent, not
        // interactable and inactive.
        GameObject start = GameUI.UI_Start = page("UI_Start", canvas, true);
        button("Normal", start, GameUI.StartNormalMode);
        button("Fast", start, GameUI.StartFastMode);
        button("About", start, GameUI.ShowAbout);
        // MusicOff is a child of the Music button, so it shows as a marker only while that button
        // is live and MusicOff itself is active.
        GameUI.MusicOff = make("MusicOff", button("Music", start, GameUI.MusicSwitch).transform);
        button("Quit", start, GameUI.Quit);

        button("Back", GameUI.UI_About = page("UI_About", canvas), GameUI.BackAbout);

        GameObject levels = GameUI.UI_ChooseLevels = page("UI_ChooseLevels", canvas);
        for (int level = 1; level <= 3; level++)
        {
            // A fresh copy for each pass of the loop, so each lambda keeps its own level rather
            // than the loop variable's final value of 4.
            int index = level;
            button("Level" + level, levels, () => GameUI.SelectLevel(index));
        }
        button("Back", levels, GameUI.BackAnyMode);

        GameObject game = GameUI.UI_GameRuntime = page("UI_GameRuntime", canvas);
        GameUI.Text_Score = make("Text_Score", game.transform, typeof(Text)).GetComponent<Text>();
        GameUI.PauseButton = button("Pause", game, GameUI.ShowPauseUI).AddComponent<Image>();
        GameUI.PauseButton.sprite = GameUI.PauseOff;
        // Built by hand because GameUI.RevokeButton must be a RectTransform, and the GameObject
        // constructor makes one only when typeof(RectTransform) is passed.
        var revoke = new GameObject("Revoke", typeof(RectTransform));
        // Parented before its Button is added, so the Button does not wake at the root but waits
        // until its page goes live.
        revoke.transform.parent = game.transform;
        GameUI.RevokeButton = (RectTransform)revoke.transform;
        GameUI.Button_Revoke = (Button)revoke.AddComponent(typeof(Button));
        GameUI.Button_Revoke.onClick.AddListener(GameUI.Revoke);
        GameUI.RevokeTime_1 = make("RevokeTime_1", revoke.transform);
        GameUI.RevokeTime_0 = make("RevokeTime_0", revoke.transform);

        GameObject pause = GameUI.UI_Pause = page("UI_Pause", canvas);
        button("Resume", pause, GameUI.BackPauseUI);
        button("Retry", pause, GameUI.Retry);
        button("Home", pause, GameUI.QuitCurrentLevel);

        GameObject over = GameUI.UI_GameOver = page("UI_GameOver", canvas);
        GameUI.GameOverScore = make("GameOverScore", over.transform, typeof(Text)).GetComponent<Text>();
        GameUI.GameOverNewBest = make("GameOverNewBest", over.transform);
        // Hidden from the start, so the GameOverNewBest marker appears only once the game
        // activates it.
        GameUI.GameOverNewBest.SetActive(false);
        button("Retry", over, GameUI.Retry);
        button("Home", over, GameUI.QuitCurrentLevel);
    }

    static void build_panel()
    {
        GameObject panel = make("TestGenerateUI", scene.transform, typeof(TestGenerateUI));
        TestGenerateUI test = panel.GetComponent<TestGenerateUI>();
        test.GameRuntime = Runtime;
        // The panel's cell is the top-left cell of level 1's grid.
        test.NumberItem = Cells[0][0, 0];
        Text text(string name) => make(name, panel.transform, typeof(Text)).GetComponent<Text>();
        test.MapXText = text("MapX");
        test.MapYText = text("MapY");
        // The map size fields are plain texts, so the set command can change them.
        test.MapXText.text = test.MapYText.text = "5";
        test.TouchNum = text("TouchNum");
        test.TouchDir = text("TouchDir");
        test.MoveCount = text("MoveCount");
        test.CarryCount = text("CarryCount");
        test.D_v_t = text("D_v_t");
        test.Min_v_t = text("Min_v_t");
        test.Max_v_t = text("Max_v_t");
        test.IsGameOver = text("IsGameOver");
        Slider slider(string name, float value)
        {
            Slider item = make(name, panel.transform, typeof(Slider)).GetComponent<Slider>();
            item.value = value;
            return item;
        }
        test.DefaultValue = slider("DefaultValue", 5);
        test.MinValue = slider("MinValue", 3);
        test.MaxValue = slider("MaxValue", 5);
        button("Refresh", panel, test.Refresh);
        test.RevokeB = button("Revoke", panel, test.Revoke).GetComponent<Button>();
        button("Quit", panel, test.Quit);
        button("GenerateMap", panel, test.GenerateMapButton);
        for (int i = 0; i < 10; i++)
        {
            // Copied for each pass so that each button's lambda keeps its own digit.
            int digit = i;
            button("Num" + i, panel, () => test.ChangeNumberItemNum(digit));
        }
    }

    static GameObject make(string name, Transform parent, params Type[] components)
    {
        var item = new GameObject(name);
        // The parent is set before components are added, so they wake at once only when the parent
        // is live; under an inactive ancestor they wait for activation.
        item.transform.parent = parent;
        foreach (Type type in components)
            item.AddComponent(type);
        return item;
    }

    static Transform bar(string name, GameObject cell)
    {
        Transform item = make(name, cell.transform).transform;
        item.localScale = new Vector3(0, 1, 1);
        return item;
    }

    static GameObject[] pool(string name, Transform parent)
    {
        // Four objects for each pool, all under the same parent.
        GameObject[] items = Enumerable.Range(0, 4).Select(i => make(name, parent)).ToArray();
        foreach (GameObject item in items)
            item.SetActive(false);
        return items;
    }

    static GameObject page(string name, GameObject canvas, bool shown = false)
    {
        GameObject item = make(name, canvas.transform, typeof(CanvasGroup));
        CanvasGroup group = item.GetComponent<CanvasGroup>();
        // The page's alpha, interactable flag and active state are set together;
        // Button.IsInteractable reads the group's flag.
        group.alpha = shown ? 1 : 0;
        group.interactable = shown;
        item.SetActive(shown);
        return item;
    }

    static GameObject button(string name, GameObject parent, UnityAction action)
    {
        GameObject item = make(name, parent.transform, typeof(Button));
        item.GetComponent<Button>().onClick.AddListener(action);
        return item;
    }

    /// <summary>Runs one typed command, then 1.5 s of frames.</summary>
    public static void Command(string line)
    {
        Run(line);
        frames(1.5f);
    }

    /// <summary>Runs one typed command and no more frames than it needs itself.</summary>
    public static void Run(string line)
    {
        // Runs of spaces give no empty words; an empty line yields no first word and falls to the
        // help text.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Missing words, bad numbers, a map that isn't shown, or a start command when GameUI is
        // null all throw here and come out as one line of text.
        try
        {
            switch (words.FirstOrDefault())
            {
                case "swipe":
                    // The default swipe is 160 pixels, moved in four steps of 40.
                    swipe(int.Parse(words[1]), int.Parse(words[2]), words[3], words.Length > 4 ? float.Parse(words[4]) : 160);
                    break;
                case "click":
                    click(words[1]);
                    break;
                case "set":
                    set(words[1], string.Join(" ", words.Skip(2)));
                    break;
                case "back":
                    // Escape counts as released for exactly one frame, then it is cleared so that
                    // GetKeyUp is not true again on later frames.
                    Input.KeysUp.Add(KeyCode.Escape);
                    Engine.Frame();
                    Input.KeysUp.Clear();
                    break;
                case "start":
                    // Passes the level and three more numbers straight to GameUI.StartGame,
                    // skipping the pages.
                    GameUI.StartGame(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]));
                    break;
                case "background":
                    // Sent to every live behaviour with no argument; nothing resumes afterwards.
                    Engine.SendToAll("OnApplicationPause");
                    break;
                case "wait":
                    frames(float.Parse(words[1]));
                    break;
                default:
                    Console.WriteLine("commands: swipe R C up|down|left|right [PX], click NAME, set NAME VALUE, back, start L A B C, background, wait S");
                    break;
            }
        }
        catch (Exception)
        {
            Console.WriteLine("can't do that here: " + line);
        }
    }

    /// <summary>A finger goes down on the cell, moves px pixels toward dir over four frames, and lifts.</summary>
    static void swipe(int row, int column, string dir, float px)
    {
        // Row and column are counted from 1. With no map active, FindIndex gives -1 and the lookup
        // throws, which Run reports.
        NumberItem cell = Cells[Array.FindIndex(maps, m => m.activeSelf)][row - 1, column - 1];
        Vector2 way = dir == "up" ? new Vector2(0, 1) : dir == "down" ? new Vector2(0, -1)
            : dir == "left" ? new Vector2(-1, 0) : dir == "right" ? new Vector2(1, 0) : throw new FormatException();
        // For level 1, row 1, column 1 the cell is at (-2.75, 2.75). With size 6.5, one pixel is
        // 13/1920 ≈ 0.00677 units, so the finger lands at about (134, 1366).
        Vector2 at = Camera.main.WorldToScreenPoint(cell.GetPos());
        // Six frames in all: one Began, four Moved that each carry a quarter of the way as their
        // delta, and one Ended at the full distance.
        touch(at, new Vector2(0, 0), TouchPhase.Began);
        for (int i = 1; i <= 4; i++)
            touch(at + way * (px * i / 4), way * (px / 4), TouchPhase.Moved);
        touch(at + way * px, new Vector2(0, 0), TouchPhase.Ended);
        // Cleared so that later frames see no finger.
        Input.touches = new Touch[0];
    }

    static void touch(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        Input.touches = new[] { new Touch { position = position, deltaPosition = delta, phase = phase } };
        Engine.Frame();
    }

    static void click(string name)
    {
        // Finds only buttons on live objects that IsInteractable allows; when several share a
        // name, such as Back, Retry or Home, the first in tree order is clicked.
        Button button = scene.GetComponentsInChildren<Button>()
            .FirstOrDefault(b => b.gameObject.name == name && b.IsInteractable());
        if (button == null)
            Console.WriteLine("nothing was clicked: " + name);
        else
        {
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                // An error inside a listener is logged and the command continues, rather than
                // being reported as a command that can't be done.
                Debug.LogException(e);
            }
        }
    }

    static void set(string name, string value)
    {
        // A slider takes the value as a number. Otherwise the first live Text with that name takes
        // it as text, and First throws when there is none, which Run reports.
        Slider slider = scene.GetComponentsInChildren<Slider>().FirstOrDefault(s => s.gameObject.name == name);
        if (slider != null)
            slider.value = float.Parse(value);
        else
            scene.GetComponentsInChildren<Text>().First(t => t.gameObject.name == name).text = value;
    }

    static void frames(float seconds)
    {
        // At 60 frames a second, Math.Round(1.5 * 60) gives 90 frames; the loop stops early once
        // the game quits.
        for (int i = 0; i < Math.Round(seconds * 60) && !Application.HasQuit; i++)
            Engine.Frame();
    }

    /// <summary>The screen as text: pages, texts, buttons, markers and the board with its bars.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder();
        if (GameUI != null)
        {
            // Lists the pages whose own active flag is set, in this fixed order.
            screen.AppendLine("pages: " + string.Join(" ", new[] { GameUI.UI_Start, GameUI.UI_About,
                GameUI.UI_ChooseLevels, GameUI.UI_GameRuntime, GameUI.UI_GameOver, GameUI.UI_Pause }
                .Where(p => p.activeSelf).Select(p => p.name)));
        }
        // Only texts on live objects are listed, in tree order.
        foreach (Text text in scene.GetComponentsInChildren<Text>())
            screen.AppendLine(text.gameObject.name + ": " + text.text);
        screen.AppendLine("buttons: " + string.Join(" ", scene.GetComponentsInChildren<Button>()
            .Select(b => b.gameObject.name + (b.IsInteractable() ? "" : "(off)"))));
        screen.AppendLine("markers: " + string.Join(" ", markers.Where(m => GameObject.Find(m) != null)));
        // The pause icon is shown only while its button is live in the hierarchy.
        if (GameUI != null && GameUI.PauseButton.gameObject.activeInHierarchy)
            screen.AppendLine("pause icon: " + GameUI.PauseButton.sprite.name);
        for (int level = 1; level <= 3; level++)
        {
            if (maps[level - 1].activeSelf)
            {
                screen.AppendLine("map " + level + ", camera size " + Camera.main.orthographicSize.ToString("0.00"));
                draw(screen, Cells[level - 1]);
            }
        }
        return screen.ToString();
    }

    /// <summary>
    /// A line a row, the digits with | where a bar is up beside them, and between the rows a line
    /// with - under each cell whose bar on that side is up.
    /// </summary>
    static void draw(StringBuilder screen, NumberItem[,] cells)
    {
        // The loop runs n + 1 times, so it prints n + 1 bar lines with a digit line between each
        // pair; for n = 4 that is 9 lines.
        int n = cells.GetLength(0);
        for (int r = 0; r <= n; r++)
        {
            var line = new StringBuilder(" ");
            for (int c = 0; c < n; c++)
                line.Append(up(r > 0 ? cells[r - 1, c].DownObsScale : null) || up(r < n ? cells[r, c].UpObsScale : null) ? "- " : "  ");
            screen.AppendLine(line.ToString().TrimEnd());
            if (r == n)
                break;
            line.Clear();
            // There are n + 1 separators for n cells, so the outer edges are drawn as well.
            for (int c = 0; c <= n; c++)
            {
                line.Append(up(c > 0 ? cells[r, c - 1].RightObsScale : null) || up(c < n ? cells[r, c].LeftObsScale : null) ? '|' : ' ');
                if (c < n)
                    line.Append(cells[r, c].GetComponent<SpriteRenderer>().sprite.name.Replace('0', '.'));
            }
            screen.AppendLine(line.ToString().TrimEnd());
        }
    }

    static bool up(Transform bar)
    {
        // A bar counts as up once its x scale is past half, so a bar partway through its animation
        // flips at the midpoint.
        return bar != null && bar.localScale.x > 0.5f;
    }
}
