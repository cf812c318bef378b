/*
 * Runs one game on a static 10x21 grid of block Transforms, which movement scripts keep up to date
 * through updateGrid as a piece moves. A piece is first created as an inert preview, then spawned
 * at the top and enabled. When movement reports that it has landed, Update detonates any pending
 * bomb, highlights full rows, pauses, erases one row per pass with another pause, and finally
 * checks for a win or loss before spawning the next piece. Mode, goal, time limit and piece count
 * are read from appManager.GlobalInfo in Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class gameManager : MonoBehaviour
{
    public int score;
    public int level = 1;
    /// <summary>
    /// -1 so the first draw can never count as a repeat.
    /// </summary>
    private int lastPieceIndex = -1;
    private int totalLines;
    private int totalPieces;
    /// <summary>
    /// Seconds of unpaused play; drives the time-attack limit and the highlight pauses.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// Seconds between automatic fall steps. movement reads it once in its own Start, so a change
    /// only affects pieces spawned afterwards.
    /// </summary>
    private float interval = 1f;
    /// <summary>
    /// elapsedTime at the last highlight or erase; Update waits until more than 0.3 s past it.
    /// </summary>
    private float highlightTime = 0.5f;
    private float initialTime;
    public Transform[] pieces;
    public GameObject ironBlock;
    public GameObject explosiveBlock;
    public GameObject gridObject;
    public static int height = 21;
    public static int width = 10;
    /// <summary>
    /// grid[x, y] holds the block at column x, row y (0 is the bottom) in gridObject's local space,
    /// or null.
    /// </summary>
    public static Transform[,] grid = new Transform[width, height];
    /// <summary>
    /// Every piece created since the last restart, so that emptied pieces and, on restart, all
    /// pieces can be destroyed.
    /// </summary>
    private ArrayList listOfCreatedPieces = new ArrayList();
    /// <summary>
    /// The newest piece, shown as a preview at (12, 18.5) until spawnPiece moves it onto the board.
    /// </summary>
    private Transform forecast;
    public Text scoreText;
    public Text levelText;
    public Text linesText;
    public Text goalText;
    private string goalString;
    public bool isGameOver = false;
    public bool isPaused = false;
    /// <summary>
    /// True from spawnPiece until movement reports a landing; while it is true, Update skips row
    /// and bomb processing.
    /// </summary>
    private bool pieceIsFalling = false;
    private bool checkingBoard = false;
    /// <summary>
    /// Set after rows are highlighted or erased; Update then returns early and resumes 0.3 s later.
    /// </summary>
    private bool waitNextFrame = false;
    public Canvas lostOverlay;
    public Canvas winOverlay;
    public Canvas pauseOverlay;

    // Comes from another scene, based on the challenge selected by user
    private appManager.GlobalInfo.GameMode gameMode;
    private int goal;
    private int timeLimit;
    private int quantityOfPieces;

    // For bomb
    public int xBomb = -1;
    /// <summary>
    /// Grid cell of the falling piece's bomb block, refreshed by movement on every move; -1 means
    /// no bomb pending.
    /// </summary>
    public int yBomb = -1;

    void Start()
    {
        // createPiece then nextPiece: the first preview is spawned at once and a new preview is
        // made. Both run before setUseNewBlocks(true) below, so unless the flag is already set,
        // these first pieces get no special blocks.
        createPiece();
        nextPiece();

        lostOverlay.enabled = false;
        winOverlay.enabled = false;
        pauseOverlay.enabled = false;

        gameMode = appManager.GlobalInfo.getGameMode();
        goal = appManager.GlobalInfo.getGoal();
        timeLimit = appManager.GlobalInfo.getTimeLimit();
        quantityOfPieces = appManager.GlobalInfo.getPiecesQuantity();

        Debug.Log("gameMode: " + gameMode);
        Debug.Log("goal: " + goal);

        initialTime = Time.deltaTime;
        appManager.GlobalInfo.setUseNewBlocks(true);

        xBomb = -1;
        yBomb = -1;
    }

    void Update()
    {
        scoreText.text = score.ToString();
        levelText.text = "Level: " + level.ToString();
        linesText.text = "Lines: " + totalLines.ToString();
        switch(gameMode)
        {
            case appManager.GlobalInfo.GameMode.arcade:
                goalText.text = "ARCADE MODE";
                break;

            case appManager.GlobalInfo.GameMode.score:
                // Clamped so the display shows 0 rather than a negative once the goal is passed.
                goalText.text = "Needed score: " + Mathf.Max(goal - score, 0);
                break;

            case appManager.GlobalInfo.GameMode.survival:
                goalText.text = "Remaining pieces: " + (quantityOfPieces - totalPieces);
                break;

            case appManager.GlobalInfo.GameMode.timeAttack:
                // For example, a limit of 60 with 12.7 s elapsed shows 48.
                goalText.text = "Remaining time: " + (timeLimit - (int)elapsedTime);
                break;
        }

        // Minimal code to test compare score with level
        if (totalLines > level * level)
        {
            // Level rises when lines exceed level squared: 2 lines reach level 2, 5 reach level 3,
            // 10 reach level 4. Each rise shortens the fall interval by 0.05 s.
            ++level;
            interval -= 0.05f;
        }

        // Minimal code for testing
        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Keypad debug keys change level or score directly; these level changes leave interval
            // untouched.
            ++level;
        }

        if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            --level;
        }

        if (Input.GetKeyDown(KeyCode.KeypadMultiply))
        {
            score += 1000;
        }

        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            score += 10000;
        }

        if (Input.GetKeyDown(KeyCode.KeypadDivide))
        {
            score -= 1000;
        }

        // Test buttons for restart etc
        if (Input.GetKeyDown(KeyCode.F2))
        {
            // F2 restarts at any time; R and M only act when the game is over or paused.
            restart();
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            if (isGameOver || isPaused)
            {
                restart();
            }
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            if (isGameOver || isPaused)
            {
                backToMenu();
            }
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            if (!isGameOver)
            {
                pause();
            }
        }

        if (!isPaused && !isGameOver)
        {
            // Frozen while paused or over, so the time limit and highlight pauses freeze too.
            elapsedTime += Time.deltaTime;
        }

        // Checks for time limit
        if ((timeLimit > 0) && (elapsedTime >= timeLimit))
        {
            // A limit of 0 disables the timer. After expiry, this runs every frame.
            gameOver(false);
        }

        // Wait a little to make the game looks nice
        if (!waitNextFrame || (elapsedTime - highlightTime > 0.3f))
        {
            waitNextFrame = false;

            if (!pieceIsFalling) // Process of erasing lines
            {
                // bomb
                if ((xBomb >= 0) && (yBomb >= 0))
                {
                    // Clears the 3x3 cells around the bomb and skips cells off the board; for a
                    // bomb at (0, 5), that is columns 0 to 1 and rows 4 to 6. The implicit bool on
                    // grid cells is false for null or destroyed objects.
                    for (int i = -1; i < 2; ++i)
                    {
                        for (int j = -1; j < 2; ++j)
                        {
                            // In range of board and not null
                            if ((xBomb + i >= 0) && (xBomb + i < width) && (yBomb + j >= 0) && (yBomb + j < height)
                                && (grid[xBomb + i, yBomb + j]))
                            {
                                Destroy(grid[xBomb + i, yBomb + j].gameObject);
                                grid[xBomb + i, yBomb + j] = null;
                            }
                        }
                    }
                    xBomb = -1;
                    yBomb = -1;
                }

                // Highlight lines to erase (wait a little for nice effect)
                highlightLinesToErase();
                if (waitNextFrame)
                {
                    return;
                }
                // Erase lines
                eraseLines();
                if (waitNextFrame)
                {
                    return;
                }

                // Check for game over before spawn new piece to erase remaining lines, if any
                if (!checkGameOver())
                {
                    nextPiece();
                    checkingBoard = false;
                }
            }
        }
    }

    /// <summary>
    /// Spawns the current preview and then makes the next one. totalPieces counts up even when the
    /// game is over.
    /// </summary>
    public void nextPiece()
    {
        if (!isGameOver)
        {
            spawnPiece();
            createPiece();
        }
        ++totalPieces;
    }

    public void createPiece()
    {
        // Draws 0 to 6, so pieces needs at least seven entries. A repeat is redrawn only once, so
        // it can still happen.
        int currentIndex = Random.Range(0, 7);
        if (currentIndex == lastPieceIndex) // Avoid two equal pieces
        {
            currentIndex = Random.Range(0, 7);
        }
        lastPieceIndex = currentIndex;

        forecast = Instantiate(pieces[currentIndex], new Vector3(12, 18.5f, 0), Quaternion.identity);

        if (appManager.GlobalInfo.getUseNewBlocks())
        {
            // Half of all pieces get one special block, split evenly, so iron and bomb each appear
            // on a quarter of pieces. Child index 0 to 3 assumes four blocks per piece.
            if (Random.value > 0.5) // Bomb or Iron
            {
                // Select random block and make new one based on it
                int blockToChange = Random.Range(0, 4);

                if (Random.value > 0.5)
                {
                    // Iron: a new block is parented under the chosen block, and the chosen block's
                    // sprite is hidden. eraseLine then removes only this child and keeps the
                    // block, so that cell needs two clears.
                    Transform child = forecast.gameObject.GetComponent<movement>().transform.GetChild(blockToChange);
                    GameObject newBlock = Instantiate(ironBlock);
                    newBlock.transform.position = child.position;
                    newBlock.transform.SetParent(child);
                    child.GetComponent<SpriteRenderer>().enabled = false;
                }
                else // Remake Bomb with green color and explosion method
                {
                    // Bomb: the new block takes the chosen child's sibling index and bombIndex, so
                    // movement's GetChild(bombIndex) finds it, and the old child is destroyed.
                    Transform child = forecast.gameObject.GetComponent<movement>().transform.GetChild(blockToChange);
                    GameObject newBlock = Instantiate(explosiveBlock);
                    newBlock.transform.position = child.position;
                    newBlock.transform.SetParent(child.parent);
                    newBlock.transform.parent.gameObject.GetComponent<movement>().bombIndex = blockToChange;
                    newBlock.transform.SetSiblingIndex(blockToChange);
                    Destroy(child.gameObject);
                }
            }
        }
        
        listOfCreatedPieces.Add(forecast);
        // Disabled so the preview neither falls nor reads input. Unity runs movement's Start, with
        // its spawn check, only once spawnPiece enables it.
        forecast.gameObject.GetComponent<movement>().enabled = false;
    }

    /// <summary>
    /// Places the preview in the top row (height - 1 = 20), hides its sprites and marks it as
    /// falling.
    /// </summary>
    public void spawnPiece()
    {
        // Make child
        forecast.SetParent(gridObject.transform);

        // Set the position and make the piece be able to move inside the game board
        forecast.localPosition = new Vector3(5, 20, 0);
        forecast.gameObject.GetComponent<movement>().enabled = true;

        // Ensure colors remain hided
        foreach (Transform child in forecast)
        {
            child.GetComponent<SpriteRenderer>().enabled = false;
        }

        pieceIsFalling = true;
    }

    // Used to round position. Needed because without it sometimes movement
    // generates a .9999 float (maybe because of time.deltatime force)
    public Vector3 roundPos(Vector3 pos)
    {
        // Each axis goes to the nearest whole number, for example 4.9999 to 5, so grid indices
        // taken from casts are correct.
        return new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
    }

    /// <summary>
    /// True only when all width cells of row y are filled.
    /// </summary>
    public bool checkLine(int y)
    {
        for (int x = 0; x < width; ++x)
        {
            // Then we must pass to next line
            if (grid[x, y] == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Expects a full row. A block with children (iron) loses the children and is restored to full
    /// opacity, undoing the highlight, but stays in the grid. Any other block is destroyed and its
    /// cell cleared.
    /// </summary>
    public void eraseLine(int y)
    {
        for (int x = 0; x < width; ++x)
        {
            // Destroy child pieces inside block
            if (grid[x, y].childCount > 0)
            {

                foreach (Transform child in grid[x, y])
                {
                    Destroy(child.gameObject);
                }

                // Remake block (with alpha of color
                grid[x, y].GetComponent<SpriteRenderer>().enabled = true;
                Color tempColor = grid[x, y].GetComponent<SpriteRenderer>().color;
                tempColor.a = 1.0f;
                grid[x, y].GetComponent<SpriteRenderer>().color = tempColor;
            }
            else
            {
                Destroy(grid[x, y].gameObject);
                grid[x, y] = null;
            }
        }
    }

    public void eraseLines()
    {
        // Because of the break, at most one row is erased per call, so multiplier is 0 or 1 and
        // each erased row adds 100 points and one line.
        int multiplier = 0;
        for (int y = 0; y < height; ++y)
        {
            if (checkLine(y))
            {
                eraseLine(y);
                moveBoardDown(y + 1);
                --y;
                ++multiplier;

                highlightTime = elapsedTime;
                waitNextFrame = true;
                break; // not the solution that someone would call elegant, but it works
            }
        }
        cleanEmptyObjects(); // Remove pieces that have 0 children
        score += 100 * multiplier * multiplier;
        totalLines += multiplier;
    }

    public void highlightLinesToErase()
    {
        for (int y = 0; y < height; ++y)
        {
            if (checkLine(y))
            {
                // Quick (apparently) verification
                if (grid[0, y].GetComponent<SpriteRenderer>().color.a != 0.5f)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        Color tempColor = grid[x, y].GetComponent<SpriteRenderer>().color;
                        tempColor.a = 0.5f;
                        grid[x, y].GetComponent<SpriteRenderer>().color = tempColor;
                    }

                    highlightTime = elapsedTime;
                    waitNextFrame = true;
                }
            }
        }
    }

    /// <summary>
    /// Destroys pieces with no blocks left; --i after RemoveAt keeps the shifted next entry from
    /// being skipped.
    /// </summary>
    public void cleanEmptyObjects()
    {
        // Remove empty forecaster blocks
        for (int i = 0; i < listOfCreatedPieces.Count; ++i)
        {
            if (((Transform)listOfCreatedPieces[i]).childCount == 0)
            {
                Destroy(((Transform)listOfCreatedPieces[i]).gameObject);
                listOfCreatedPieces.RemoveAt(i);
                --i;
            }
        }
    }

    public void cleanGameBoard()
    {
        // Remove forecaster blocks
        for (int i = 0; i < listOfCreatedPieces.Count; ++i)
        {
            Transform currentPiece = (Transform)listOfCreatedPieces[i];
            // Unity's == treats destroyed objects as null, so pieces already removed are skipped.
            if (currentPiece != null)
            {
                Destroy(currentPiece.gameObject);
            }
        }
        listOfCreatedPieces.Clear();

        // Remove forecast actually on game, if it exists
        Destroy(forecast);
    }

    /// <summary>
    /// Moves a block down one row only into an empty cell, updating both the grid and its world
    /// position. y must be at least 1.
    /// </summary>
    public void moveLineDown(int y)
    {
        for (int x = 0; x < width; ++x)
        {
            if (grid[x, y] != null && grid[x, y - 1] == null)
            {
                grid[x, y - 1] = grid[x, y];
                grid[x, y] = null;
                grid[x, y - 1].transform.position += new Vector3(0, -1, 0);
            }
        }
    }

    /// <summary>
    /// Works bottom-up from row y, so each block falls at most one cell. After row 3 is erased,
    /// rows 4 to 20 land on rows 3 to 19, while blocks above a kept iron cell stay put.
    /// </summary>
    public void moveBoardDown(int y)
    {
        for (int currentY = y; currentY < height; ++currentY)
        {
            moveLineDown(currentY);
        }
    }

    /// <summary>
    /// The goal is checked first, so a landing that both wins and reaches the top row counts as a
    /// win. Any block in the top row means a loss.
    /// </summary>
    public bool checkGameOver()
    {
        // Can't check for game over case when in goal mode
        if (checkForGoal())
        {
            return true;
        }

        // Arcade
        for (int x = 0; x < width; ++x)
        {
            if (grid[x, height - 1] != null)
            {
                gameOver(false);
                return true; // returning true to make piece not spawn
            }
        }
        return false;
    }

    public float getInterval()
    {
        return interval;
    }

    /// <summary>
    /// Only shows one overlay; it never hides the other.
    /// </summary>
    public void gameOver(bool win)
    {
        isGameOver = true;

        if (win)
        {
            winOverlay.enabled = true;
        }
        else
        {
            lostOverlay.enabled = true;
        }
    }

    // Making it accessable in the event of clicking a button
    public void gameOver()
    {
        gameOver(false);
    }

    public void restart()
    {
        // Order: destroy pieces, clear the grid, hide overlays, reset counters, clear flags, then
        // make a fresh preview and spawn it.
        cleanGameBoard();

        cleanGrid();

        resetCanvas();

        resetScore();

        isGameOver = false;
        isPaused = false;

        createPiece();
        nextPiece();
    }

    public void backToMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void resetCanvas()
    {
        lostOverlay.enabled = false;
        winOverlay.enabled = false;
        pauseOverlay.enabled = false;
    }

    public void resetScore()
    {
        score = 0;
        level = 1;
        interval = 1f;
        totalLines = 0;
        elapsedTime = 0;
        totalPieces = 0;
    }

    public void pause()
    {
        isPaused = !isPaused;
        pauseOverlay.enabled = isPaused;
    }

    // Method will return 'true' if user has fulfilled its goal
    public bool checkForGoal()
    {
        if (gameMode == appManager.GlobalInfo.GameMode.arcade)
        {
            return false;
        }

        if (gameMode == appManager.GlobalInfo.GameMode.score && score >= goal)
        {
            gameOver(true);
            return true;
        }

        if (gameMode == appManager.GlobalInfo.GameMode.survival && totalPieces >= quantityOfPieces)
        {
            gameOver(true);
            return true;
        }

        if (gameMode == appManager.GlobalInfo.GameMode.timeAttack && score >= goal)
        {
            gameOver(true);
            return true;
        }

        return false;
    }

    public void setPieceIsFalling(bool isPieceFalling)
    {
        pieceIsFalling = isPieceFalling;
    }

    /// <summary>
    /// Casts truncate, but the position is already rounded, so they give whole cell indices.
    /// </summary>
    public void setBomb(Vector3 pos)
    {
        Vector3 tempPos = getRelativePosition(pos);
        xBomb = (int)tempPos.x;
        yBomb = (int)tempPos.y;
    }

    public Vector3 getRelativePosition(Vector3 pos)
    {
        return gridObject.transform.InverseTransformPoint(roundPos(pos));
    }

    // Uses inverse method to check inside condition, but without to check for inverse transformation
    public bool insideGrid(Vector3 pos)
    {
        Vector3 tempPos = getRelativePosition(pos);
        return ((int)tempPos.x >= 0 && (int)tempPos.x < width && (int)tempPos.y >= 0);
    }

    public void cleanGrid()
    {
        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                grid[x, y] = null;
            }
        }
    }

    /// <summary>
    /// Clears every cell owned by this piece, then writes each block's current cell. Blocks at y
    /// &gt;= height are left out of the grid.
    /// </summary>
    public void updateGrid(Transform piece)
    {
        // remove old childs
        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                if ((grid[x, y] != null) && (grid[x, y].parent == piece))
                {
                    grid[x, y] = null;
                }
            }
        }

        // add new childs
        foreach (Transform child in piece)
        {
            Vector3 pos = getRelativePosition(child.position);

            if (pos.y < height)
            {
                grid[(int)pos.x, (int)pos.y] = child;
            }
        }
    }

    public Transform getTransformInsideGrid(Vector3 pos)
    {
        Vector3 tempPos = getRelativePosition(pos);
        // Above the board this returns null, so validatePosition treats those cells as free.
        return (tempPos.y > (height - 1)) ? null : grid[(int)tempPos.x, (int)tempPos.y];
    }
}
