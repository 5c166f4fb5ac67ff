// Stand-in for Unity's UnityEngine.UI API: just the Image component the plug-in touches.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }

        public bool raycastTarget { get; set; } = true;
    }
}
