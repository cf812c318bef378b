/*
 * Each frame, hides the sprite of every child block whose position in the parent's space lies
 * above gameManager.height - 3 (row 18 when height is 21) and shows all the others.
 */
using UnityEngine;

public class BlockVisibility : MonoBehaviour
{
    private int height;

    void Start()
    {
        height = gameManager.height;
    }

    // Update is called once per frame
    void Update()
    {
        foreach (Transform block in transform)
        {
            if (transform.parent != null && transform.parent.InverseTransformPoint(block.position).y > gameManager.height - 3)
            {
                block.GetComponent<SpriteRenderer>().enabled = false;
            }
            else
            {
                block.GetComponent<SpriteRenderer>().enabled = true;
            }
        }
    }
}
