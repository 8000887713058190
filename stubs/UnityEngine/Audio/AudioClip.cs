// Stand-in for the engine's audio clip asset (UnityEngine.AudioClip): a length, no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }

        internal float Length { get; set; }

        public float length
        {
            get { return Length; }
        }
    }
}
