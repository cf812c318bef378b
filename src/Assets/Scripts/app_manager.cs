/*
 * Menu scene that builds one button per entry in a fixed challenge table. Clicking a button copies
 * that challenge's mode, goal, time limit and piece count into the static GlobalInfo holder, then
 * loads GameScene. Because GlobalInfo is static, its values outlive the scene change, and
 * gameManager reads them back in its Start, so the copy has to finish before the load. The public
 * set methods forward single values into the same holder.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class appManager : MonoBehaviour
{
    public static int goal;
    public static appManager.GlobalInfo.GameMode gameMode;
    public GameObject challengePanel;
    public GameObject prefabButton;

    // Available challenges shown in the menu
    private Challenge[] challenges = new Challenge[]
    {
        new Challenge("Score 1", "Score 1", GlobalInfo.GameMode.score, 5000, 0, 0),
        new Challenge("Survival 1", "Survival 1", GlobalInfo.GameMode.survival, 0, 0, 50),
        new Challenge("Time Attack 1", "Time Attack 1", GlobalInfo.GameMode.timeAttack, 1000, 60, 0),
        new Challenge("Score 2", "Score 2", GlobalInfo.GameMode.score, 7500, 0, 0),
        new Challenge("Survival 2", "Survival 2", GlobalInfo.GameMode.survival, 0, 0, 75),
        new Challenge("Time Attack 2", "Time Attack 2", GlobalInfo.GameMode.timeAttack, 2000, 60, 0),
        new Challenge("Score 3", "Score 3", GlobalInfo.GameMode.score, 10000, 0, 0),
        new Challenge("Survival 3", "Survival 3", GlobalInfo.GameMode.survival, 0, 0, 120),
        new Challenge("Time Attack 3", "Time Attack 3", GlobalInfo.GameMode.timeAttack, 3000, 75, 0),
        new Challenge("Score 4", "Score 4", GlobalInfo.GameMode.score, 15000, 0, 0),
        new Challenge("Survival 4", "Survival 4", GlobalInfo.GameMode.survival, 0, 0, 150),
        new Challenge("Time Attack 4", "Time Attack 4", GlobalInfo.GameMode.timeAttack, 4000, 75, 0),
        new Challenge("Score 5", "Score 5", GlobalInfo.GameMode.score, 20000, 0, 0),
        new Challenge("Survival 5", "Survival 5", GlobalInfo.GameMode.survival, 0, 0, 200),
        new Challenge("Time Attack 5", "Time Attack 5", GlobalInfo.GameMode.timeAttack, 5000, 90, 0)
    };

    void Awake()
    {
        // Fixed 360x640 window, taller than wide, and not full screen.
        Screen.SetResolution(360, 640, false);
        Screen.fullScreen = false;
    }

    public void Start()
    {
        // Create one button for each challenge
        for (int i = 0; i < challenges.Length; ++i)
        {
            // Each button is a prefab copy placed under challengePanel. SetParent with false keeps
            // the prefab's local position, rotation and scale rather than its world placement.
            GameObject buttonObject = Instantiate(prefabButton);
            buttonObject.transform.SetParent(challengePanel.transform, false);
            buttonObject.transform.localScale = new Vector3(1, 1, 1);

            Button button = buttonObject.GetComponent<Button>();
            button.GetComponentInChildren<Text>().text = challenges[i].getText();

            // Copy of the loop counter. A C# for-loop variable is shared across iterations, so
            // without this copy every listener would read challenges.Length after the loop and
            // index past the array.
            int index = i;
            button.onClick.AddListener(() =>
            {
                // setGameMode takes an int, so the enum is cast here and cast back inside
                // GlobalInfo.
                GlobalInfo.setGameMode((int)challenges[index].getType());
                GlobalInfo.setGoal(challenges[index].getGoal());
                GlobalInfo.setTimeLimit(challenges[index].getTimeLimit());
                GlobalInfo.setPiecesQuantity(challenges[index].getPieces());
                startGame();
            });
        }
    }

    public void startGame()
    {
        SceneManager.LoadScene("GameScene");
    }

    public void setGameMode(int setMode)
    {
        GlobalInfo.setGameMode(setMode);
    }

    public void setGoal(int setGoal)
    {
        GlobalInfo.setGoal(setGoal);
    }

    public void setTimeLimit(int setTime)
    {
        GlobalInfo.setTimeLimit(setTime);
    }

    /// <summary>
    /// Read-only menu entry. Constructor order is name, text, mode, goal score, time limit in
    /// seconds, piece count, with 0 where a mode ignores a value; for example, Time Attack 1 asks
    /// for 1000 points within 60 seconds and Survival 1 for 50 pieces.
    /// </summary>
    private class Challenge
    {
        private string name;
        private string text;
        private GlobalInfo.GameMode type;
        private int goal;
        private int timeLimit;
        private int pieces;

        public Challenge(string name, string text, GlobalInfo.GameMode type, int goal, int timeLimit, int pieces)
        {
            this.name = name;
            this.text = text;
            this.type = type;
            this.goal = goal;
            this.timeLimit = timeLimit;
            this.pieces = pieces;
        }

        public string getName()
        {
            return name;
        }

        public string getText()
        {
            return text;
        }

        public GlobalInfo.GameMode getType()
        {
            return type;
        }

        public int getGoal()
        {
            return goal;
        }

        public int getTimeLimit()
        {
            return timeLimit;
        }

        public int getPieces()
        {
            return pieces;
        }
    }

    // Information shared between scenes
    public static class GlobalInfo
    {
        private static int goal;
        /// <summary>
        /// Static defaults are 0 and false, so before any challenge is chosen the mode reads as
        /// arcade, and goal, time limit and piece count read as 0.
        /// </summary>
        private static GameMode gameMode;
        private static int timeLimit;
        private static int piecesQuantity;
        /// <summary>
        /// Read by gameManager.createPiece to decide whether iron and bomb blocks may appear;
        /// gameManager sets it true at game start.
        /// </summary>
        private static bool useNewBlocks;

        public static GameMode getGameMode()
        {
            return gameMode;
        }

        /// <summary>
        /// No range check: 3 becomes timeAttack, while a value outside 0 to 3 gives an unnamed
        /// GameMode that matches no case in gameManager.
        /// </summary>
        public static void setGameMode(int setMode)
        {
            gameMode = (GameMode)setMode;
        }

        public static int getGoal()
        {
            return goal;
        }

        public static void setGoal(int setGoal)
        {
            goal = setGoal;
        }

        public static int getTimeLimit()
        {
            return timeLimit;
        }

        public static void setTimeLimit(int setTime)
        {
            timeLimit = setTime;
        }

        public static int getPiecesQuantity()
        {
            return piecesQuantity;
        }

        public static void setPiecesQuantity(int setPieces)
        {
            piecesQuantity = setPieces;
        }

        public static bool getUseNewBlocks()
        {
            return useNewBlocks;
        }

        public static void setUseNewBlocks(bool setUse)
        {
            useNewBlocks = setUse;
        }

        /// <summary>
        /// Modes cross scenes as ints, so order matters: arcade 0, score 1, survival 2, timeAttack
        /// 3.
        /// </summary>
        public enum GameMode
        {
            arcade,
            score,
            survival,
            timeAttack
        }
    }
}
