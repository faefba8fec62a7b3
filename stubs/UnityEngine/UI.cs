// A stand-in for the Unity engine's UI components: the values that the game sets and the host reads.
namespace UnityEngine.UI
{
    public class InputField : Behaviour
    {
        public string text = string.Empty;
        public bool interactable = true;
    }

    public class Text : Behaviour
    {
        public string text = string.Empty;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
