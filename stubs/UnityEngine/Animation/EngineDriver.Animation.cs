// Driver part for the stand-in animation and audio: creates the clip and mixer assets that scenes would
// hold, gives clips to animation components, and reads mixer values.
using UnityEngine.Audio;

namespace UnityEngine
{
    public static partial class EngineDriver
    {
        /// <summary>An animation clip asset of that length whose events are sent by name when played.</summary>
        public static AnimationClip CreateClip(string name, float length, params (float time, string function)[] events)
        {
            var clip = new AnimationClip { name = name, Length = length };
            foreach ((float time, string function) in events)
            {
                clip.Events.Add(new AnimationEvent(time, function));
            }
            return clip;
        }

        /// <summary>Gives an Animation a clip it can then play by name.</summary>
        public static void AddClip(Animation animation, AnimationClip clip)
        {
            animation.AddClip(clip);
        }

        /// <summary>Gives an Animator a state (the clip) it can then play by name.</summary>
        public static void AddClip(Animator animator, AnimationClip clip)
        {
            animator.AddClip(clip);
        }

        public static AudioClip CreateAudioClip(string name, float length)
        {
            return new AudioClip { name = name, Length = length };
        }

        public static AudioMixer CreateAudioMixer(string name)
        {
            return new AudioMixer { name = name };
        }

        /// <summary>The value last set on a mixer parameter; false if none was set.</summary>
        public static bool GetMixerFloat(AudioMixer mixer, string name, out float value)
        {
            return mixer.GetFloat(name, out value);
        }
    }
}
