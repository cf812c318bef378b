using UnityEngine;

/// <summary>
/// Controls one falling piece. It is enabled only by spawnPiece and disabled for good once the
/// piece lands.
/// </summary>
public class movement : MonoBehaviour
{
    public bool shouldRotate;
    public bool rotate360;
    private bool fell;
    private gameManager gameManager;
    private float fall;
    private float interval;
    public int bombIndex = -1;

    void Start()
    {
        gameManager = FindObjectOfType<gameManager>();
        fall = 0;
        // Read once, so level changes apply from the next spawned piece.
        interval = gameManager.getInterval();

        // First step happens at spawn. If it is blocked, the board is topped out: the game ends
        // and the piece is removed.
        if (!moveDown())
        {
            // Garantee it won't continue moving if in same position that makes GameOver
            enabled = false;
            gameManager.gameOver();
            // It is spawned but can't move
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Allow movement only if conditions are right
        if (!gameManager.isPaused && !gameManager.isGameOver)
        {
            // Move right
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                moveHorizontally(1);
            }

            // Move left
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                moveHorizontally(-1);
            }

            // Rotate
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                rotation();
            }
            
            // Acelerar descida
            if (Input.GetKeyDown(KeyCode.DownArrow) && !fell)
            {
                while (moveDown());
                fell = true;
                fall = Time.time;
            }
            
            // Automatically fall (we need two ways to assure the piece will correctly stop)
            if (Time.time - fall >= interval)
            {
                if (moveDown())
                {
                    fell = false;
                }
                else
                {
                    // Triggers final interaction with game board
                    gameManager.setPieceIsFalling(false);
                    enabled = false;
                }
                fall = Time.time;
            }
        }
    }

    private void moveHorizontally(int valueToAdd)
    {
        transform.position += new Vector3(valueToAdd, 0, 0);

        if (!validatePosition())
        {
            transform.position -= new Vector3(valueToAdd, 0, 0);
        }
        else
        {
            updateGrid();
        }
    }

    // Modified so when it CAN'T go down, it activates 'false' in script
    private bool moveDown()
    {
        transform.position += new Vector3(0, -1, 0);

        if (!validatePosition())
        {
            transform.position += new Vector3(0, 1, 0);
            return false;
        } 
        
        updateGrid();
        return true;
    }

    // Rotates around z axis (face to faces)
    private void rotation()
    {
        if (shouldRotate)
        {
            if (!rotate360)
            {
                // Quaternion z, not degrees. Pieces that are not rotate360 alternate between 0 and
                // -90 degrees.
                if (transform.rotation.z < 0) {
                    rotate(false);
                }
                else
                {
                    rotate(true);
                }
            }
            else
            {
                rotate(true);
            }
        }
    }

    private void rotate(bool reverse)
    {
        int valueToRotate = 90;
        int valueToRollback = -90;
        if (reverse)
        {
            valueToRotate *= -1;
            valueToRollback *= -1;
        }

        transform.Rotate(0, 0, valueToRotate);
        
        if (!validatePosition())
        {
            transform.Rotate(0, 0, valueToRollback);
        }
        else
        {
            // Rotates child pieces so they won't change original colors
            foreach (Transform child in transform)
            {
                // Counter-rotates each block so its sprite keeps its world orientation.
                child.Rotate(0, 0, valueToRollback);
            }
            
            updateGrid();
        }
    }

    /// <summary>
    /// Valid when every rounded block is inside the board and its cell is empty or owned by this
    /// piece.
    /// </summary>
    private bool validatePosition()
    {
        foreach (Transform child in transform)
        {
            // Rounds position
            Vector3 currentPostion = gameManager.roundPos(child.position);

            if (!gameManager.insideGrid(currentPostion))
            {
                return false;
            }

            // Checks if one square of the next position is being occupied by a child that isn't from piece
            if (gameManager.getTransformInsideGrid(currentPostion) != null && 
                gameManager.getTransformInsideGrid(currentPostion).parent != transform)
            {
                return false;
            }
        }
        return true;
    }

    private void updateGrid()
    {
        // Refreshes the explosive block's cell on every accepted move.
        if (bombIndex >= 0)
        {
            gameManager.setBomb(transform.GetChild(bombIndex).position);
        }
        gameManager.updateGrid(transform);
    }
}
