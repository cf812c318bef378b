/*
 * Runs the game through the stub player loop and checks what the scripts leave on the board and in
 * the HUD. The static constructor registers the scenes and runs one long frame. frame, wait and
 * place feed keys one 1/8 s frame at a time; play stores a challenge's settings and loads
 * GameScene; falling, preview, row, shape and button read the objects back. Each test starts by
 * loading a scene, and Player.Frame destroys every object before building it. No object outlives a
 * test, but static fields such as the stored settings are left as the last test set them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using GameMode = appManager.GlobalInfo.GameMode;

// The game keeps static state (the board, the challenge), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the scenes that the start registers, frame by frame at 1/8 s with a player's
// keys, and reads the scripts' objects back. Seeds fix the pieces that Random deals.
public class game_tests
{
    /// <summary>
    /// 1/8 is exact in binary, so the sums in wait do not drift: wait(1) runs 8 frames, wait(1 -
    /// step) 7, wait(1 + step) 9 and wait(3) 24.
    /// </summary>
    const float step = 0.125f;

    static game_tests()
    {
        scenes.register();
        // A game starts after some time in the menu: a piece's first fall then comes at once.
        Player.Frame(1);
    }

    static void frame(params KeyCode[] keys)
    {
        // Player.Frame replaces Input.pressed each time, so a key counts as pressed in this one
        // frame only.
        Player.Frame(step, keys);
    }

    static void wait(float seconds)
    {
        for (float time = 0; time < seconds; time += step)
        {
            frame();
        }
    }

    // Opens GameScene for a challenge, as a menu button does; the first piece has entered.
    static gameManager play(GameMode mode, int goal, int timeLimit, int pieces, int seed)
    {
        appManager.GlobalInfo.setGameMode((int)mode);
        appManager.GlobalInfo.setGoal(goal);
        appManager.GlobalInfo.setTimeLimit(timeLimit);
        appManager.GlobalInfo.setPiecesQuantity(pieces);
        appManager.GlobalInfo.setUseNewBlocks(true);
        Random.InitState(seed);
        SceneManager.LoadScene("GameScene");
        // The first frame builds the scene and runs Awake, Start and Update. Objects created
        // during that frame's Start or Update missed its Start loop, so they get their Start in
        // the second frame.
        frame();
        frame();
        return Object.FindObjectOfType<gameManager>();
    }

    static Transform falling(gameManager game)
    {
        Transform grid = game.gridObject.transform;
        // The last child added to the grid object. SetParent appends at the end, so this is the
        // most recently entered piece.
        return grid.GetChild(grid.childCount - 1);
    }

    static Transform preview()
    {
        // Only the waiting piece has no parent, since the entered pieces sit under the grid
        // object. Single throws if there is not exactly one such piece.
        return Object.FindObjectsOfType<movement>().Single(m => m.transform.parent == null).transform;
    }

    // Moves the falling piece by that many columns, drops it and waits until the next one enters.
    static void place(int columns)
    {
        // One arrow per frame, because a key held across frames still counts once per frame.
        // place(-4) gives four LeftArrow frames, then DownArrow, then 24 empty frames.
        for (int i = 0; i < System.Math.Abs(columns); ++i)
        {
            frame(columns < 0 ? KeyCode.LeftArrow : KeyCode.RightArrow);
        }
        frame(KeyCode.DownArrow);
        wait(3);
    }

    // A board row as 'x' for a taken cell and '.' for a free one.
    static string row(int y)
    {
        // Reads the static gameManager.grid as [x, y], columns 0 to width - 1.
        return string.Concat(Enumerable.Range(0, gameManager.width).Select(x => gameManager.grid[x, y] != null ? 'x' : '.'));
    }

    // The piece's blocks as offsets from its centre, e.g. "-1,0 0,0 0,1 1,0" (+ 0 turns -0 into 0).
    static string shape(Transform piece)
    {
        return string.Join(" ", piece.Cast<Transform>().Select(b => (Mathf.Round(b.position.x - piece.position.x) + 0) + "," + (Mathf.Round(b.position.y - piece.position.y) + 0)).OrderBy(b => b));
    }

    static Button button(string label)
    {
        // Matches the first Text in the button's tree; First throws if no button has that label.
        return Object.FindObjectsOfType<Button>().First(b => b.GetComponentInChildren<Text>().text == label);
    }

    [Fact]
    public void menu_shows_a_button_per_challenge()
    {
        SceneManager.LoadScene("MainMenu");
        frame();
        Transform panel = Object.FindObjectOfType<appManager>().challengePanel.transform;
        Assert.Equal(15, panel.childCount);
        Assert.Equal("Score 1", panel.GetChild(0).GetComponentInChildren<Text>().text);
        Assert.Equal("Time Attack 5", panel.GetChild(14).GetComponentInChildren<Text>().text);
        Assert.Equal((360, 640, false), (Screen.width, Screen.height, Screen.fullScreen));
    }

    [Fact]
    public void challenge_button_stores_it_and_opens_the_game()
    {
        SceneManager.LoadScene("MainMenu");
        frame();
        // Invoked directly rather than through Enter; the next frame loads the scene the listener
        // asked for.
        button("Time Attack 3").onClick.Invoke();
        frame();
        Assert.Equal(GameMode.timeAttack, appManager.GlobalInfo.getGameMode());
        Assert.Equal((3000, 75, 0), (appManager.GlobalInfo.getGoal(), appManager.GlobalInfo.getTimeLimit(), appManager.GlobalInfo.getPiecesQuantity()));
        Assert.Equal("Remaining time: 75", Object.FindObjectOfType<gameManager>().goalText.text);
    }

    [Fact]
    public void arcade_button_starts_arcade()
    {
        // Starts from score mode so that the check shows the Arcade button overriding an earlier
        // mode.
        appManager.GlobalInfo.setGameMode((int)GameMode.score);
        SceneManager.LoadScene("MainMenu");
        frame();
        button("Arcade").onClick.Invoke();
        frame();
        Assert.Equal("ARCADE MODE", Object.FindObjectOfType<gameManager>().goalText.text);
    }

    [Fact]
    public void next_piece_waits_and_current_falls_a_row_a_second()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 9);
        Assert.Equal((12f, 18.5f), (preview().position.x, preview().position.y));
        // Entered at (5, 20): Start moves it to 19 and its first fall comes at once.
        Transform piece = falling(game);
        // Trace: the piece enters at y 20, Start puts it at 19, and the immediate fall leaves 18
        // after play's two frames. Seven more frames (0.875 s) keep it at 18, and the eighth, at 1
        // s, drops it to 17.
        Assert.Equal((5f, 18f), (piece.localPosition.x, piece.localPosition.y));
        wait(1 - step);
        Assert.Equal(18f, piece.localPosition.y);
        frame();
        Assert.Equal(17f, piece.localPosition.y);
    }

    [Fact]
    public void arrows_move_rotate_and_drop()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 1287);
        Transform piece = falling(game);
        frame(KeyCode.LeftArrow);
        Assert.Equal(4f, piece.position.x);
        frame(KeyCode.RightArrow);
        Assert.Equal(5f, piece.position.x);
        frame(KeyCode.UpArrow);
        Assert.Equal("0,-1 0,-2 0,0 0,1", shape(piece));
        frame(KeyCode.UpArrow);
        Assert.Equal("-1,0 0,0 1,0 2,0", shape(piece));
        frame(KeyCode.DownArrow);
        // DownArrow drops the piece in one frame to the floor row, y 0.
        Assert.Equal(0f, piece.position.y);
        wait(3);

        piece = falling(game);
        frame(KeyCode.UpArrow);
        frame(KeyCode.UpArrow);
        // The second piece is a T, whose offsets after two turns are those of its prefab turned
        // upside down.
        Assert.Equal("-1,0 0,-1 0,0 1,0", shape(piece));
        place(0);

        piece = falling(game);
        string before = shape(piece);
        frame(KeyCode.UpArrow);
        // A shape that does not change under UpArrow is the O, the only prefab built with
        // shouldRotate false.
        Assert.Equal(before, shape(piece));
    }

    [Fact]
    public void moves_and_turns_that_leave_the_board_or_overlap_are_undone()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 1287);
        Transform piece = falling(game);
        frame(KeyCode.UpArrow);
        for (int i = 0; i < 6; ++i)
        {
            frame(KeyCode.LeftArrow);
        }
        Assert.Equal(0f, piece.position.x);
        frame(KeyCode.UpArrow);
        // Turning back at x 0 would put the horizontal I's left block in column -1, so the turn is
        // undone.
        Assert.Equal("0,-1 0,-2 0,0 0,1", shape(piece));
        place(0);

        piece = falling(game);
        for (int i = 0; i < 3; ++i)
        {
            frame(KeyCode.LeftArrow);
        }
        frame(KeyCode.DownArrow);
        frame(KeyCode.LeftArrow);
        frame(KeyCode.UpArrow);
        Assert.Equal((2f, 0f), (piece.position.x, piece.position.y));
        Assert.Equal("-1,0 0,0 0,1 1,0", shape(piece));
    }

    [Fact]
    public void full_row_is_highlighted_then_cleared_and_the_level_rises()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 35);
        // Level 0, so that the first line (1 > 0 * 0) raises it.
        frame(KeyCode.KeypadMinus);
        place(-4);
        place(3);
        frame(KeyCode.DownArrow);
        // DownArrow, then 9 frames (1.125 s), after which every cell of row 0 has alpha 0.5. The
        // two further seconds let the row clear and the rows above move down.
        wait(1 + step);
        Assert.All(Enumerable.Range(0, gameManager.width), x => Assert.Equal(0.5f, gameManager.grid[x, 0].GetComponent<SpriteRenderer>().color.a));
        wait(2);
        Assert.Equal("........xx", row(0));
        Assert.Equal("..........", row(1));
        // One line gives a score of 100, one line and level 1; the fall interval becomes 0.95.
        Assert.Equal((100, "Lines: 1", 1), (game.score, game.linesText.text, game.level));
        Assert.Equal(1f - 0.05f, game.getInterval());
        // Restarting sets the level and the fall interval back together.
        frame(KeyCode.F2);
        Assert.Equal((1, 1f), (game.level, game.getInterval()));
    }

    [Fact]
    public void iron_block_takes_two_clears()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 1172327);
        place(-4);
        place(3);
        // This I carries iron on its right-most block, at column 7.
        place(0);
        Assert.Equal(".......xxx", row(0));
        // After the first clear, the iron cell at column 7 is still taken, has no child blocks,
        // and is still drawn.
        Assert.Equal(0, gameManager.grid[7, 0].childCount);
        Assert.True(gameManager.grid[7, 0].GetComponent<SpriteRenderer>().enabled);
        place(0);
        place(-4);
        // The second clear empties column 7, leaving a score of 200 and level 2.
        Assert.Equal(".....x....", row(0));
        Assert.Equal((200, 2), (game.score, game.level));
    }

    [Fact]
    public void bomb_clears_the_square_around_it()
    {
        play(GameMode.arcade, 0, 0, 0, 4204);
        place(0);
        // A T whose centre block is the bomb lands on the I, at (5, 1).
        place(0);
        Assert.Equal(new[] { ".......x..", "..........", ".........." }, new[] { row(0), row(1), row(2) });
    }

    [Fact]
    public void bomb_at_the_edge_clears_only_cells_on_the_board()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 102);
        place(-4);
        Assert.Equal("..xx......", row(0));
        // The bomb's square reaches past the left edge here, yet the play goes on without a game
        // over.
        Assert.False(game.isGameOver);
    }

    [Theory]
    [InlineData(GameMode.score, 5000, 0, 0, "Needed score: 5000")]
    [InlineData(GameMode.survival, 0, 0, 50, "Remaining pieces: 49")]
    [InlineData(GameMode.timeAttack, 1000, 60, 0, "Remaining time: 60")]
    public void hud_shows_score_level_lines_and_goal(GameMode mode, int goal, int timeLimit, int pieces, string goalLine)
    {
        gameManager game = play(mode, goal, timeLimit, pieces, 9);
        Assert.Equal(("0", "Level: 1", "Lines: 0", goalLine), (game.scoreText.text, game.levelText.text, game.linesText.text, game.goalText.text));
    }

    [Theory]
    [InlineData(GameMode.score)]
    [InlineData(GameMode.timeAttack)]
    public void goal_score_wins_when_a_piece_lands(GameMode mode)
    {
        gameManager game = play(mode, 5000, 60, 0, 9);
        for (int i = 0; i < 5; ++i)
        {
            // Five presses add 1000 each, reaching the goal of 5000, but the win is only checked
            // when a piece lands.
            frame(KeyCode.KeypadMultiply);
        }
        Assert.False(game.isGameOver);
        place(0);
        Assert.True(game.winOverlay.enabled);
        Assert.False(game.lostOverlay.enabled);
    }

    // Seed 1 ends with a block in the top row, seed 0 with a piece that cannot enter.
    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void full_board_loses(int seed, bool blockInTopRow)
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, seed);
        // Capped at 30 pieces so that a seed that never loses cannot loop for ever.
        for (int pieces = 0; !game.isGameOver && pieces < 30; ++pieces)
        {
            place(0);
        }
        Assert.True(game.lostOverlay.enabled);
        // Row height - 1 is the top row of the grid.
        Assert.Equal(blockInTopRow, row(gameManager.height - 1) != "..........");
    }

    [Fact]
    public void time_limit_loses()
    {
        // With a 2 s limit, the game is still on after 8 frames and over after 16.
        gameManager game = play(GameMode.timeAttack, 1000, 2, 0, 9);
        wait(1);
        Assert.False(game.isGameOver);
        wait(1);
        Assert.True(game.lostOverlay.enabled);
    }

    [Fact]
    public void survival_wins_when_the_piece_count_is_reached()
    {
        gameManager game = play(GameMode.survival, 0, 0, 2, 9);
        place(0);
        Assert.False(game.isGameOver);
        place(0);
        // The game is won as the second of the two pieces lands.
        Assert.True(game.winOverlay.enabled);
    }

    [Fact]
    public void pause_freezes_give_up_loses_r_restarts_m_opens_the_menu()
    {
        gameManager game = play(GameMode.timeAttack, 1000, 60, 0, 9);
        Transform piece = falling(game);
        frame(KeyCode.P);
        Assert.True(game.pauseOverlay.enabled);
        float y = piece.position.y;
        wait(3);
        // Across 24 paused frames, neither the piece nor the remaining time changes.
        Assert.Equal((y, "Remaining time: 60"), (piece.position.y, game.goalText.text));
        // Going on, the piece falls at once: its interval passed during the pause.
        frame(KeyCode.P);
        Assert.False(game.pauseOverlay.enabled);
        // The piece falls exactly one row on the first frame after going on.
        Assert.Equal(y - 1, piece.position.y);

        // Pauses again so that the Give up button under the pause overlay is shown; the click
        // itself is invoked directly.
        frame(KeyCode.P);
        button("Give up").onClick.Invoke();
        Assert.True(game.lostOverlay.enabled);
        frame(KeyCode.R);
        // R after a loss clears the game-over, pause and overlay flags together.
        Assert.False(game.isGameOver || game.isPaused || game.lostOverlay.enabled || game.pauseOverlay.enabled);

        frame(KeyCode.M);
        // M with the game neither paused nor over leaves GameScene loaded.
        Assert.NotNull(Object.FindObjectOfType<gameManager>());
        frame(KeyCode.P);
        frame(KeyCode.M);
        // The frame after M loads the menu, since LoadScene takes effect on the next frame.
        frame();
        Assert.NotNull(Object.FindObjectOfType<appManager>());
    }

    [Fact]
    public void f2_restart_empties_the_board_and_the_counters()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 35);
        place(0);
        frame(KeyCode.KeypadPlus);
        frame(KeyCode.KeypadMultiply);
        frame(KeyCode.F2);
        frame();
        // F2, then one frame: row 0 is empty, the score is back to 0 and the level back to 1.
        Assert.Equal("..........", row(0));
        Assert.Equal((0, 1), (game.score, game.level));
    }

    [Fact]
    public void menu_then_new_game_starts_from_an_empty_board()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 35);
        place(0);
        frame(KeyCode.P);
        frame(KeyCode.M);
        frame();
        // A new challenge from the menu after a game with a placed piece still finds row 0 empty.
        button("Score 1").onClick.Invoke();
        frame();
        Assert.Equal("..........", row(0));
    }

    [Fact]
    public void test_keys_change_level_and_score()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 9);
        frame(KeyCode.KeypadPlus);
        Assert.Equal(2, game.level);
        frame(KeyCode.KeypadMinus);
        Assert.Equal(1, game.level);
        frame(KeyCode.KeypadMultiply);
        Assert.Equal(1000, game.score);
        frame(KeyCode.KeypadDivide);
        Assert.Equal(0, game.score);
        frame(KeyCode.Backspace);
        // After the divide key takes the score from 1000 to 0, Backspace leaves 10000.
        Assert.Equal(10000, game.score);
    }

    [Fact]
    public void blocks_in_the_top_rows_stay_hidden_and_the_preview_shows()
    {
        gameManager game = play(GameMode.arcade, 0, 0, 0, 9);
        Transform piece = falling(game);
        // The T's centre is on row 18: its top block, on row 19, stays hidden.
        Assert.Equal("-1,0 0,0 0,1 1,0", shape(piece));
        // The order follows the T prefab's offsets, so the fourth flag belongs to its top block at
        // (0, 1), the one on row 19.
        Assert.Equal(new[] { true, true, true, false }, piece.Cast<Transform>().Select(b => b.GetComponent<SpriteRenderer>().enabled));
        Assert.All(preview().Cast<Transform>(), b => Assert.True(b.GetComponent<SpriteRenderer>().enabled));
        wait(1);
        // After 8 frames the piece has fallen a row, and all four blocks are drawn.
        Assert.All(piece.Cast<Transform>(), b => Assert.True(b.GetComponent<SpriteRenderer>().enabled));
    }
}
