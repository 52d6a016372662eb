/*
 * Checks the game end to end by feeding typed commands to Program and reading back the text screen
 * it draws, where each line has the form "name: value". Boards are read and written through the
 * NumberItem cells of the map on show: lay sets digits and board turns them back into a row
 * string. All tests share Program's static state and the saved PlayerPrefs. Each test therefore
 * begins with Program.Load, and the constructor wipes the saved data before it. Command timing
 * matters: run returns after each command, and tests call Program.Run where they look at the game
 * in the middle of an animation.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share the one static world of the engine stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test for each thing the game does, through the example's scene and typed commands, then
/// the rules those rest on. New digits are set to 1 where a board is laid out, and a board laid out
/// full gets its new digit on the one cell that a merge empties.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It keeps best
    /// scores and the sound choice from one test out of the next; SoundSettingIsOnUntilSavedOff
    /// relies on starting from nothing saved.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Commands are applied strictly in order and the screen is drawn once, after the last of them.
    /// A test that needs the screen between commands must call this again.
    /// </summary>
    static string run(params string[] commands)
    {
        foreach (string command in commands)
            Program.Command(command);
        return Program.Screen();
    }

    static string line(string screen, string name)
    {
        // Single makes the test fail when the label is missing or appears twice. The value is the
        // text after "name:", trimmed, so "pages: UI_Start" yields "UI_Start". Labels may contain
        // spaces, as "pause icon" does.
        return screen.Split('\n').Single(l => l.StartsWith(name + ":")).Substring(name.Length + 1).Trim();
    }

    /// <summary>
    /// The map index is taken one less, so while map 2 is shown this reads Program.Cells[1].
    /// </summary>
    static NumberItem[,] cells => Program.Cells[Program.Runtime.GetMapsIndex() - 1];

    /// <summary>Sets the digits of the shown board, row by row from the top; the rest is cleared.</summary>
    static void lay(params string[] rows)
    {
        // Both loops are bounded by GetLength(0), so the board is taken to be square. Rows or
        // columns beyond the given strings are set to 0. For example, lay("5") on a 4x4 map leaves
        // one 5 in the top-left cell and fifteen empty cells.
        for (int r = 0; r < cells.GetLength(0); r++)
            for (int c = 0; c < cells.GetLength(0); c++)
                cells[r, c].Num = r < rows.Length && c < rows[r].Length && rows[r][c] != '.' ? rows[r][c] - '0' : 0;
    }

    static string board()
    {
        // Each row becomes one string, with '.' for 0, and rows are joined by single spaces. On a
        // 4x4 board, index 3 is the top-right cell and index 5 is the start of the second row.
        return string.Join(" ", Enumerable.Range(0, cells.GetLength(0)).Select(r => new string(Enumerable
            .Range(0, cells.GetLength(0)).Select(c => cells[r, c].Num == 0 ? '.' : (char)('0' + cells[r, c].Num)).ToArray())));
    }

    /// <summary>The board is as given, but for one new 1 on one of its empty cells.</summary>
    static void expect_with_new_digit(params string[] rows)
    {
        // Equal lengths are checked first, so a board of the wrong size fails here rather than in
        // the diff below.
        string expected = string.Join(" ", rows), actual = board();
        Assert.Equal(expected.Length, actual.Length);
        // Spaces between rows are the same in both strings, so only cells can show up in this
        // diff.
        var changed = Enumerable.Range(0, expected.Length).Where(i => expected[i] != actual[i]).ToList();
        // Passing actual as the message prints the real board when the check fails.
        Assert.True(changed.Count == 1 && expected[changed[0]] == '.' && actual[changed[0]] == '1', actual);
    }

    [Fact]
    public void StartLoadsTheAssetsAndShowsTheSavedSoundOff()
    {
        // The sound is saved as off before loading, so the start screen has to read it from
        // storage.
        new LoadPersistentData().SetSoundOn(false);
        Program.Load(false);
        string screen = Program.Screen();
        Assert.Equal("UI_Start", line(screen, "pages"));
        Assert.Equal("MusicOff", line(screen, "markers"));
        // The mask starts see-through; QuitFades checks that it ends fully opaque.
        Assert.Equal(0, Program.GameUI.Mask.color.a);
        Assert.Equal("9", AssetsInitializer.Numbers[9].name);
        Assert.NotNull(AssetsInitializer.NumberEffects);
    }

    [Fact]
    public void ModesOpenLevelSelectInTheirModeAndBackReturns()
    {
        Program.Load(false);
        Assert.Equal("UI_ChooseLevels", line(run("click Normal"), "pages"));
        Assert.Equal(GameMode.Normal, Program.Runtime.GetGameMode());
        Assert.Equal("UI_Start", line(run("click Back"), "pages"));
        run("click Fast");
        Assert.Equal(GameMode.Fast, Program.Runtime.GetGameMode());
    }

    [Fact]
    public void AboutOpensAndBackReturns()
    {
        Program.Load(false);
        Assert.Equal("UI_About", line(run("click About"), "pages"));
        Assert.Equal("UI_Start", line(run("click Back"), "pages"));
    }

    [Fact]
    public void PickingALevelShowsItsMapWithOneFiveAndZoomsTheCamera()
    {
        Program.Load(false);
        string screen = run("click Normal", "click Level2");
        Assert.Equal("UI_GameRuntime", line(screen, "pages"));
        Assert.Equal("分数:0", line(screen, "Text_Score"));
        Assert.Contains("map 2,", screen);
        // Level 2 opens as a 5x5 board holding a single 5. The orthographic size is checked to lie
        // between 4.95 and 5.05.
        Assert.Equal("5", new string(board().Where(char.IsDigit).ToArray()));
        Assert.Equal(5, cells.GetLength(0));
        Assert.InRange(Camera.main.orthographicSize, 4.95f, 5.05f);
    }

    [Fact]
    public void StartGameDrawsNewDigitsFromItsThree()
    {
        Program.Load(false);
        // The first number picks the map, which is 6x6 as asserted below, and the other three are
        // the digits drawn for new cells.
        run("click Fast", "start 1 4 6 8");
        lay("5");
        run("swipe 1 1 right");
        Assert.Equal(6, cells.GetLength(0));
        Assert.Equal('5', board()[5]);
        // After the 5 is removed from the string, exactly one digit should remain, and it must be
        // one of 4, 6 or 8.
        Assert.Contains(board().Remove(5, 1).Single(char.IsDigit), "468");
    }

    [Fact]
    public void FastSwipeMergesAndCarriesOnThroughANine()
    {
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        lay("..4.", ".6..", "759.", "...2");
        string screen = run("swipe 3 1 right");
        // 7 + 5 leaves 2; one goes to the 6 above and the 9, which passes one on to the 4 and back to
        // the merged 2; the 2 at the bottom right is in no line with them.
        expect_with_new_digit("..5.", ".7..", ".3..", "...2");
        Assert.Equal("分数:5", line(screen, "Text_Score"));

        // 5 + 5 leaves an empty cell between two 9s: the upper 9's carry empties the lower one, which
        // then gets no second carry of its own.
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        lay(".9..", "55..", ".9..");
        screen = run("swipe 2 1 right");
        expect_with_new_digit("....", "....", "....", "....");
        Assert.Equal("分数:3", line(screen, "Text_Score"));
    }

    [Fact]
    public void NormalSwipeAnimatesAndIgnoresSwipesUntilItEnds()
    {
        Program.Load(false);
        run("click Normal", "start 3 1 1 1");
        lay("9211", "1111", "1155", "1198");
        // Program.Run is used so the swipe is caught mid-animation: the moving 9 is shown as an
        // effect sprite while its cell already reads empty.
        Program.Run("swipe 1 1 right");
        GameObject moving = GameObject.Find("NumEffects(Clone)");
        Assert.Equal("9", moving.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("0211", board().Substring(0, 4).Replace('.', '0'));
        // This swipe arrives before the first animation ends, so the board after the wait shows
        // only the first swipe. Compare UndoSteps, where the same two swipes both apply.
        Program.Run("swipe 4 4 left");
        string screen = run("wait 0");
        Assert.Equal("1121 1211 1155 1198", board());
        Assert.Equal("分数:3", line(screen, "Text_Score"));
        Assert.Null(GameObject.Find("NumEffects(Clone)"));
        // After the move ends, two map effects and two carry effects are still shown.
        Assert.Equal(2, Program.Runtime.Groups.MapEffects.Count(e => e.activeSelf));
        Assert.Equal(2, Program.Runtime.Groups.CarryEffects.Count(e => e.activeSelf));
    }

    [Fact]
    public void UndoStepsBackOnceWithASpinAndShrinkingCells()
    {
        Program.Load(false);
        run("click Normal", "start 3 1 1 1");
        lay("9211", "1111", "1155", "1198");
        string screen = run("swipe 1 1 right", "swipe 4 4 left");
        Assert.Equal("1121 1211 1165 1271", board());
        Assert.Equal("Pause Revoke", line(screen, "buttons"));
        Assert.Equal("RevokeTime_1", line(screen, "markers"));
        // Fifteen frames are stepped so the undo can be seen part way through. The button has
        // turned past -180 degrees, the cell that will change is shrinking, and cell (0,0) keeps
        // its full scale.
        Program.Run("click Revoke");
        for (int i = 0; i < 15; i++)
            Engine.Frame();
        Assert.True(Program.GameUI.RevokeButton.eulerAngles.z < -180);
        Assert.True(cells[3, 3].transform.localScale.x < 0.5f);
        Assert.Equal(1, cells[0, 0].transform.localScale.x);
        // Once the undo ends, the board and score are those after the first swipe. The button is
        // back at 0 degrees and shown off, and no undos are left.
        screen = run("wait 0");
        Assert.Equal("1121 1211 1155 1198", board());
        Assert.Equal("分数:3", line(screen, "Text_Score"));
        Assert.Equal("Pause Revoke(off)", line(screen, "buttons"));
        Assert.Equal("RevokeTime_0", line(screen, "markers"));
        Assert.Equal(0, Program.GameUI.RevokeButton.eulerAngles.z);
    }

    [Fact]
    public void UndoAfterASwipeThatDidNothingRestoresTheScoreOfBeforeTheMove()
    {
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        lay("9211", "1111", "1155", "1198");
        // The third swipe changes nothing, so the undo reverts the second swipe, back to the board
        // and score after the first.
        run("swipe 1 1 right", "swipe 4 4 left", "swipe 1 1 right");
        string screen = run("click Revoke");
        Assert.Equal("1121 1211 1155 1198", board());
        Assert.Equal("分数:3", line(screen, "Text_Score"));
    }

    [Fact]
    public void PauseStopsSwipesUntilResume()
    {
        Program.Load(false);
        run("click Fast", "click Level3");
        lay("5");
        // The swipe made while paused leaves the board unchanged. After Resume, the same swipe
        // carries the 5 to the right edge.
        string screen = run("click Pause", "swipe 1 1 right");
        Assert.Equal("UI_GameRuntime UI_Pause", line(screen, "pages"));
        Assert.Equal("PauseOn", line(screen, "pause icon"));
        Assert.Equal("5... .... .... ....", board());
        screen = run("click Resume", "swipe 1 1 right");
        Assert.Equal("PauseOff", line(screen, "pause icon"));
        Assert.Equal('5', board()[3]);
    }

    [Fact]
    public void GameOverShowsTheScoreAndTheNewBestOnlyWhenItIsBeaten()
    {
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        // Both rounds end at a score of 3. Only the first round beats the empty saved best, so
        // only it shows the new-best marker.
        for (int round = 0; round < 2; round++)
        {
            lay("9211", "1111", "1111", "1111");
            // Before the swipe the laid-out board still has a move, so waiting does not end the
            // game.
            Assert.Equal("UI_GameRuntime", line(run("wait 0"), "pages"));
            string screen = run("swipe 1 1 right");
            Assert.Equal("UI_GameRuntime UI_GameOver", line(screen, "pages"));
            Assert.Equal("分数:3", line(screen, "GameOverScore"));
            Assert.Equal(round == 0 ? "GameOverNewBest RevokeTime_1" : "RevokeTime_1", line(screen, "markers"));
            run("click Retry");
        }
        // The best of 3 is now stored for this level, so setting 3 again reports that it was not
        // beaten.
        Assert.False(new LoadPersistentData().SetFastModeMaxScore(3, 3));
    }

    [Fact]
    public void RetryFromPauseOrGameOverStartsANewBoard()
    {
        Program.Load(false);
        run("click Fast", "click Level3");
        lay("5");
        run("swipe 1 1 right", "click Pause");
        void retry_starts_a_new_board()
        {
            string screen = run("click Retry");
            Assert.Equal("UI_GameRuntime", line(screen, "pages"));
            Assert.Equal("分数:0", line(screen, "Text_Score"));
            Assert.Equal("5", new string(board().Where(char.IsDigit).ToArray()));
        }
        retry_starts_a_new_board();
        // No two 1s sum to 10 or more, so this full board has no move and the game ends on the
        // next wait.
        lay("1111", "1111", "1111", "1111");
        Assert.Equal("UI_GameRuntime UI_GameOver", line(run("wait 0"), "pages"));
        retry_starts_a_new_board();
    }

    [Fact]
    public void QuittingTheLevelFromPauseOrGameOverGoesBackToStart()
    {
        Program.Load(false);
        run("click Normal", "click Level3", "click Pause");
        string screen = run("click Home");
        Assert.Equal("UI_Start", line(screen, "pages"));
        // Going Home takes the map off the screen, so no "map" line is drawn.
        Assert.DoesNotContain("map", screen);
        run("click Normal", "click Level1");
        // Level 1 is 6x6, so six rows of six 1s fill it with no move left.
        lay("111111", "111111", "111111", "111111", "111111", "111111");
        Assert.Equal("UI_GameRuntime UI_GameOver", line(run("wait 0"), "pages"));
        Assert.Equal("UI_Start", line(run("click Home"), "pages"));
        Assert.Contains("map 2,", run("click Fast", "click Level2"));
    }

    [Fact]
    public void SoundChoiceIsSavedInTheBackgroundAndShownAtTheNextStart()
    {
        Program.Load(false);
        // The "background" command is what saves the sound choice here; the reload below proves
        // that it was stored.
        Assert.Equal("MusicOff", line(run("click Music", "background"), "markers"));
        Program.Load(false);
        Assert.Equal("MusicOff", line(Program.Screen(), "markers"));
        Assert.Equal("", line(run("click Music"), "markers"));
    }

    [Fact]
    public void QuitFadesInTheMaskSavesTheSoundAndEnds()
    {
        Program.Load(false);
        // No "background" step is run, so the saved sound-off value below must come from Quit
        // itself.
        run("click Music", "click Quit");
        Assert.True(Application.HasQuit);
        Assert.Equal(1, Program.GameUI.Mask.color.a);
        Assert.Equal(0, new LoadPersistentData().SoundOn);
    }

    [Fact]
    public void BackKeyStepsBackToStartThenQuits()
    {
        Program.Load(false);
        // From About or level select, Back returns to Start. Only a Back pressed on Start quits
        // the game.
        Assert.Equal("UI_Start", line(run("click About", "back"), "pages"));
        Assert.Equal("UI_Start", line(run("click Fast", "back"), "pages"));
        Assert.False(Application.HasQuit);
        run("back");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void DebugPanelShowsTheGameAndDrivesIt()
    {
        // Console output is captured so the error printed for the bad MapX value can be found; the
        // console is restored before the quit check.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Program.Load(true);
        string screen = run("set DefaultValue 7", "click Refresh");
        Assert.Equal("7", new string(board().Where(char.IsDigit).ToArray()));
        // The three debug fields read 7, 3 and 5, with DefaultValue set to 7.
        Assert.Equal("7 3 5", line(screen, "D_v_t") + " " + line(screen, "Min_v_t") + " " + line(screen, "Max_v_t"));
        run("click Num9");
        Program.Run("swipe 1 1 right");
        screen = Program.Screen();
        // The touch fields are read in the middle of the move, before the wait finishes it.
        Assert.Equal("9 Right", line(screen, "TouchNum") + " " + line(screen, "TouchDir"));
        screen = run("wait 0");
        Assert.Equal("1", line(screen, "MoveCount"));
        Assert.Contains(" Revoke ", line(screen, "buttons"));
        Assert.Contains(" Revoke(off) ", line(run("click Revoke"), "buttons"));
        // "five" is not a number, so generating the map prints an error; Num2 then leaves a 2 in
        // the top-left cell.
        run("set MapX five", "click GenerateMap", "click Num2");
        Assert.Contains("error: ", output.ToString());
        Assert.Equal('2', board()[0]);
        run("click Quit");
        Console.SetOut(console);
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void ADigitSlidesToTheEdgeOrUpToTheNextDigit()
    {
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        lay("5");
        run("swipe 1 1 right");
        expect_with_new_digit("...5", "....", "....", "....");
        lay("5..3");
        run("swipe 1 1 right");
        // The 5 stops next to the 3 because 5 + 3 is under 10 and the two cannot merge.
        expect_with_new_digit("..53", "....", "....", "....");
        lay("5..7", "....", "...4");
        run("swipe 1 1 right");
        // The merged 2 lands at the edge, and the 4 two rows below in the same column gains one,
        // from the carry.
        expect_with_new_digit("...2", "....", "...5", "....");
    }

    [Fact]
    public void SwipesThatMakeNoMoveChangeNothing()
    {
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        lay("45");
        // A sum under 10, an empty cell, the edge, and a drag under 120 px.
        string screen = run("swipe 1 1 right", "swipe 1 3 right", "swipe 1 1 left", "swipe 1 2 up", "swipe 1 2 right 119");
        Assert.Equal("45.. .... .... ....", board());
        Assert.Equal("分数:0", line(screen, "Text_Score"));
        // A drag of exactly 120 px is enough, so the limit is inclusive. The 5 slides away from
        // the 4, which stays where it is.
        run("swipe 1 2 right 120");
        expect_with_new_digit("4..5", "....", "....", "....");
    }

    [Fact]
    public void BarsStandAtTheEdgesAndBetweenDigitsThatCanNotMerge()
    {
        Program.Load(false);
        run("click Fast", "start 3 1 1 1");
        lay("9211", "1111", "5511", "5155");
        string screen = run("swipe 1 1 right");
        string[] expected =
        {
            " - - - -",
            "|1|1|2|1|",
            " - - - -",
            "|1|2|1|1|",
            " - - - -",
            "|5 5|1|1|",
            "   - - -",
            "|5|1|5 5|",
            " - - - -",
        };
        // A space where a bar would stand marks two neighbours that can merge: the 5s of the third
        // row, and the 5 above the 5 in the first column.
        Assert.EndsWith(string.Join("\n", expected) + "\n", screen);
    }

    [Fact]
    public void BestScoreIsSavedOnlyWhenBeatenApartByLevelAndMode()
    {
        var data = new LoadPersistentData();
        // A score only counts as beaten when it is higher. An equal or lower score returns false,
        // even from a new instance that reads the saved value. Each level and mode keeps its own
        // best.
        Assert.True(data.SetNormalModeMaxScore(1, 5));
        Assert.False(data.SetNormalModeMaxScore(1, 5));
        Assert.False(new LoadPersistentData().SetNormalModeMaxScore(1, 4));
        Assert.True(data.SetNormalModeMaxScore(2, 3));
        Assert.True(data.SetFastModeMaxScore(1, 3));
        Assert.True(data.SetNormalModeMaxScore(1, 6));
    }

    [Fact]
    public void SoundSettingIsOnUntilSavedOffAndKeptAcrossAReload()
    {
        // Nothing is saved after the constructor clears PlayerPrefs, so sound reads as 1. Each
        // instance below is new, so the 0 comes from storage.
        Assert.Equal(1, new LoadPersistentData().SoundOn);
        new LoadPersistentData().SetSoundOn(false);
        Assert.Equal(0, new LoadPersistentData().SoundOn);
    }
}
