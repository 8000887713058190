// Stand-in for the engine's animation clip asset (UnityEngine.AnimationClip): a length, a wrap mode and
// animation events; it animates no property.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        internal AnimationClip()
        {
        }

        /// <summary>Length of the clip in seconds.</summary>
        internal float Length { get; set; }

        internal WrapMode WrapMode { get; set; }

        /// <summary>Events sent by name to the playing object when the playhead passes their time.</summary>
        internal List<AnimationEvent> Events { get; } = new List<AnimationEvent>();
    }

    /// <summary>A message sent by name at a time of a clip, with an optional string argument.</summary>
    internal sealed class AnimationEvent
    {
        internal AnimationEvent(float time, string functionName, string stringParameter = null)
        {
            Time = time;
            FunctionName = functionName;
            StringParameter = stringParameter;
        }

        internal float Time { get; }
        internal string FunctionName { get; }
        internal string StringParameter { get; }
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }
}
