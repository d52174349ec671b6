/*
 * Stand-in for Unity's UI and event-system modules (UnityEngine.UI, UnityEngine.EventSystems):
 * plain components that hold what the scripts set; nothing is drawn. The start reads them to print
 * the screen, and selects the button that a player clicks.
 */
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Text : Behaviour
    {
        public string text;
        public Color color = Color.white;
        public int resizeTextMaxSize = 40;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject;
    }
}
