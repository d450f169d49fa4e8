// Stand-in for the Unity engine's audio, animation, mesh and UI pieces and for TextMeshPro (not served
// by any registry): blank assets and components that only keep the state the code sets, with no
// sound, no animation and no rendering.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void PlayOneShot(AudioClip clip, float volumeScale) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1;

        /// <summary>Stand-in only: the state the last Play started.</summary>
        public string currentState { get; set; }

        public void Play(string stateName, int layer) => currentState = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => currentState = stateName;
    }

    public class Mesh : Object { }

    public class Material : Object { }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    public class CanvasGroup : Behaviour { }

    public enum TextAnchor { UpperCenter = 1 }
}

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
        public TextAnchor childAlignment { get; set; }
        public bool reverseArrangement { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
        public float fontSize { get; set; }
    }
}
