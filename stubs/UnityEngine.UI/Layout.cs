// Stand-in for the engine's UI layout components (UnityEngine.UI.GridLayoutGroup, ScrollRect): present on
// objects, no layout or scrolling runs.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : MonoBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
    }
}
