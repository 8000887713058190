// Stand-in for the engine's 3D text (UnityEngine.TextMesh): holds its text; draws nothing.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
