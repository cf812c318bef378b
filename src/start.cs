using UnityEngine;
using UnityEngine.SceneManagement;

// The start: registers the two scenes, opens "MainMenu" as Unity opens a build's first scene, and
// plays the game in this terminal.
public static class start
{
    static void Main()
    {
        scenes.register();
        // Loaded by Play's first frame, so register must come first.
        SceneManager.LoadScene("MainMenu");
        Player.Play();
    }
}
