/*
 * Builds the objects of the two scenes when they are loaded. register files a builder under each
 * scene name. Each builder creates GameObjects, attaches appManager or gameManager, and fills
 * their public fields with the texts, overlays, buttons and prefabs it makes. The helpers nest:
 * piece and block end in create, and button and overlay go through text, which also ends in
 * create, so every object is named, parented and given its components in one place. Objects passed
 * to Player.Prefab (the challenge button, the seven pieces and the iron and bomb blocks) stay
 * outside the scene until they are copied.
 */
using UnityEngine;
using UnityEngine.UI;

// Stand-in for the MainMenu and GameScene scene files and their prefabs, which Unity keeps as
// assets: builds only what the scripts reference, with placeholder art whose first letters the
// player draws (a piece's blocks by its letter, '#' iron, 'B' bomb, '|' and '=' the board's edges).
public static class scenes
{
    public static void register()
    {
        // The keys must equal the names given to SceneManager.LoadScene. Player.Frame destroys
        // every object before it calls the builder, so each load builds a fresh set.
        Player.scenes["MainMenu"] = mainMenu;
        Player.scenes["GameScene"] = gameScene;
    }

    static void mainMenu()
    {
        GameObject canvas = create("Menu", null);
        canvas.AddComponent<Canvas>();
        appManager app = create("App", null).AddComponent<appManager>();
        app.challengePanel = create("Challenges", canvas);
        // Built without a parent and marked as a prefab, so the player neither draws it nor lists
        // it among the clickable buttons.
        app.prefabButton = Player.Prefab(button("Challenge", null));
        button("Arcade", canvas).GetComponent<Button>().onClick.AddListener(() =>
        {
            app.setGameMode(0);
            app.setGoal(0);
            app.setTimeLimit(0);
            app.startGame();
        });
    }

    static void gameScene()
    {
        gameManager manager = create("Game", null).AddComponent<gameManager>();
        GameObject hud = create("Hud", null);
        hud.AddComponent<Canvas>();
        manager.scoreText = text("", hud);
        manager.levelText = text("", hud);
        manager.linesText = text("", hud);
        manager.goalText = text("", hud);
        manager.lostOverlay = overlay("You lost. R: restart, M: menu");
        manager.winOverlay = overlay("You won! R: restart, M: menu");
        manager.pauseOverlay = overlay("Paused. P: go on, R: restart, M: menu");
        // A child of the pause overlay, so it is listed and drawn only while that overlay's canvas
        // is enabled.
        button("Give up", manager.pauseOverlay.gameObject).GetComponent<Button>().onClick.AddListener(manager.gameOver);
        manager.gridObject = create("Grid", null);

        // The edges of the visible board: rows 0 to height - 3, columns 0 to width - 1.
        GameObject board = create("Board", null);
        // The walls start at y = -1 so that they meet the floor row at both corners. With height
        // h, each wall has h - 1 cells, and the top two rows get none.
        for (int y = -1; y < gameManager.height - 2; ++y)
        {
            block("|", -1, y, board);
            block("|", gameManager.width, y, board);
        }
        for (int x = 0; x < gameManager.width; ++x)
        {
            block("=", x, -1, board);
        }

        manager.pieces = new Transform[]
        {
            piece("I", true, false, -1, 0, 0, 0, 1, 0, 2, 0),
            piece("O", false, false, 0, 0, 1, 0, 0, 1, 1, 1),
            piece("T", true, true, -1, 0, 0, 0, 1, 0, 0, 1),
            piece("S", true, false, -1, 0, 0, 0, 0, 1, 1, 1),
            piece("Z", true, false, -1, 1, 0, 1, 0, 0, 1, 0),
            piece("J", true, true, -1, 1, -1, 0, 0, 0, 1, 0),
            piece("L", true, true, -1, 0, 0, 0, 1, 0, 1, 1)
        };
        manager.ironBlock = Player.Prefab(block("#iron", 0, 0, null));
        manager.explosiveBlock = Player.Prefab(block("Bomb", 0, 0, null));
    }

    // A prefab of four blocks at the given x and y offsets from the piece's centre.
    static Transform piece(string letter, bool shouldRotate, bool rotate360, params int[] offsets)
    {
        // Marked as a prefab before its blocks are added; the blocks, as its children, are left
        // out of the scene along with it.
        GameObject created = Player.Prefab(create(letter + " piece", null));
        movement moves = created.AddComponent<movement>();
        moves.shouldRotate = shouldRotate;
        moves.rotate360 = rotate360;
        created.AddComponent<BlockVisibility>();
        // Offsets are read in (x, y) pairs, so each call's eight numbers make four blocks; the T's
        // are (-1,0), (0,0), (1,0) and (0,1).
        for (int i = 0; i < offsets.Length; i += 2)
        {
            block(letter, offsets[i], offsets[i + 1], created);
        }
        return created.transform;
    }

    static GameObject block(string name, int x, int y, GameObject parent)
    {
        GameObject created = create(name, parent);
        created.transform.localPosition = new Vector3(x, y, 0);
        created.AddComponent<SpriteRenderer>();
        return created;
    }

    static Canvas overlay(string content)
    {
        Canvas canvas = create(content, null).AddComponent<Canvas>();
        text(content, canvas.gameObject);
        return canvas;
    }

    static GameObject button(string label, GameObject parent)
    {
        GameObject created = create(label, parent);
        created.AddComponent<Button>();
        text(label, created);
        return created;
    }

    static Text text(string content, GameObject parent)
    {
        Text created = create(content, parent).AddComponent<Text>();
        created.text = content;
        return created;
    }

    static GameObject create(string name, GameObject parent)
    {
        GameObject created = new GameObject(name);
        // A null parent makes a root object; false keeps the local position exactly as block then
        // sets it.
        created.transform.SetParent(parent?.transform, false);
        return created;
    }
}
