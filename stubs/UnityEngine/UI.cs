// Stand-in for Unity's SpriteRenderer, Canvas, UnityEngine.UI's Button and Text, and
// UnityEngine.Events: only the members that Program calls. The player draws them as text.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public bool enabled = true;
        public Color color = Color.white;
    }

    // A disabled canvas hides the texts and buttons beneath it.
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Button : Behaviour
    {
        // Not a field, so that a copy gets its own.
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}
