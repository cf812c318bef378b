// Stand-in for Unity's SceneManager and player loop: Frame runs one frame as Unity does, and Play
// runs frames in real time in a terminal, drawing the scene as text. Not Unity's own code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string loading;

        // Loaded at the start of the next frame.
        public static void LoadScene(string sceneName)
        {
            loading = sceneName;
        }
    }
}

namespace UnityEngine
{
    public static class Player
    {
        // What builds each scene (the stand-in for its scene file), under the name LoadScene takes.
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // Takes an object that a scene builds out of the scene: a prefab is never updated, drawn or found.
        public static GameObject Prefab(GameObject prefab)
        {
            prefab.prefab = true;
            return prefab;
        }

        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            if (SceneManager.loading != null)
            {
                // Every object goes, prefabs too, and no OnDestroy is sent, unlike Unity.
                foreach (GameObject old in GameObject.all.ToArray())
                {
                    old.destroy();
                }
                scenes[SceneManager.loading]();
                SceneManager.loading = null;
                foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    behaviour.call("Awake");
                }
            }
            // Not capped here; Unity limits deltaTime to Time.maximumDeltaTime.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.pressed = new HashSet<KeyCode>(keys);
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.call("Start");
            }
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && b.started))
            {
                behaviour.call("Update");
            }
            Object.carryOutDestroys();
        }

        // About 30 frames a second until the process is stopped (Ctrl+C).
        public static void Play()
        {
            Stopwatch clock = Stopwatch.StartNew();
            int selected = 0;
            string shown = null;
            List<Button> buttons = visibleButtons();
            while (true)
            {
                List<KeyCode> keys = new List<KeyCode>();
                bool enter = false;
                while (Console.KeyAvailable)
                {
                    ConsoleKeyInfo key = Console.ReadKey(true);
                    int keypad = "+-*/".IndexOf(key.KeyChar);
                    if (keypad >= 0)
                    {
                        keys.Add(KeyCode.KeypadPlus + keypad);
                    }
                    else if (Enum.TryParse(key.Key.ToString(), out KeyCode code))
                    {
                        keys.Add(code);
                    }
                    enter |= key.Key == ConsoleKey.Enter;
                    selected += key.Key == ConsoleKey.DownArrow ? 1 : key.Key == ConsoleKey.UpArrow ? -1 : 0;
                }
                // Unity's keyboard navigation: Up and Down choose among the buttons shown, Enter clicks.
                selected = Math.Clamp(selected, 0, Math.Max(buttons.Count - 1, 0));
                if (enter && buttons.Count > 0)
                {
                    buttons[selected].onClick.Invoke();
                }
                Frame((float)clock.Elapsed.TotalSeconds - Time.time, keys.ToArray());
                buttons = visibleButtons();
                string screen = draw(buttons.Count > 0 ? buttons[Math.Min(selected, buttons.Count - 1)] : null);
                if (screen != shown)
                {
                    Console.Write("\u001b[H\u001b[J" + screen);
                    shown = screen;
                }
                Thread.Sleep(33);
            }
        }

        static List<Button> visibleButtons()
        {
            return GameObject.scene().Where(visible).Select(g => g.GetComponent<Button>()).Where(b => b != null && b.enabled).ToList();
        }

        // Whether no disabled canvas stands above the object.
        static bool visible(GameObject gameObject)
        {
            for (Transform t = gameObject.transform; t is not null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                {
                    return false;
                }
            }
            return true;
        }

        // The visible texts and buttons in scene order, then each enabled sprite at its rounded
        // position as the first letter of its object's name ('~' while it is see-through).
        static string draw(Button selected)
        {
            StringBuilder screen = new StringBuilder();
            Dictionary<(int x, int y), char> sprites = new Dictionary<(int x, int y), char>();
            foreach (GameObject gameObject in GameObject.scene())
            {
                SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
                if (sprite != null && sprite.enabled)
                {
                    Vector3 at = gameObject.transform.position;
                    sprites[((int)Math.Floor(at.x + 0.5), (int)Math.Floor(at.y + 0.5))] = sprite.color.a < 1 ? '~' : gameObject.name[0];
                }
                Button button = gameObject.GetComponent<Button>();
                Text text = gameObject.GetComponent<Text>();
                if (!visible(gameObject))
                {
                    continue;
                }
                if (button != null && button.enabled)
                {
                    screen.AppendLine((button == selected ? "> [" : "  [") + button.GetComponentInChildren<Text>().text + "]");
                }
                else if (text != null && text.enabled && gameObject.transform.parent?.GetComponent<Button>() == null)
                {
                    screen.AppendLine(text.text);
                }
            }
            if (sprites.Count > 0)
            {
                screen.AppendLine();
                for (int y = sprites.Keys.Max(k => k.y); y >= sprites.Keys.Min(k => k.y); --y)
                {
                    for (int x = sprites.Keys.Min(k => k.x); x <= sprites.Keys.Max(k => k.x); ++x)
                    {
                        screen.Append(sprites.TryGetValue((x, y), out char letter) ? letter : ' ').Append(' ');
                    }
                    screen.AppendLine();
                }
            }
            return screen.ToString();
        }
    }
}
