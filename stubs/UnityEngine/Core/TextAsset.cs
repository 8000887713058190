// Stand-in for the engine's text asset (UnityEngine.TextAsset).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
