// Stand-in for the engine's coroutine handles and waits (UnityEngine.YieldInstruction, Coroutine, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, AsyncOperation); CoreLoop runs them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        internal YieldInstruction()
        {
        }
    }

    /// <summary>A running coroutine: a stack of routines (a yielded IEnumerator runs on top until it ends).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routines.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal Stack<IEnumerator> Routines { get; } = new Stack<IEnumerator>();

        /// <summary>What the top routine last yielded.</summary>
        internal object Waiting { get; set; }

        /// <summary>Scaled time at which a WaitForSeconds ends.</summary>
        internal double WaitUntil { get; set; }

        /// <summary>The frame in which it last ran (it runs at most once per frame, besides end of frame).</summary>
        internal int LastFrame { get; set; }

        /// <summary>Ended or stopped.</summary>
        internal bool Done { get; set; }
    }

    /// <summary>Waits the given seconds of scaled time, counted from the yield.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }

        internal float Seconds { get; }
    }

    /// <summary>Waits until the given unscaled seconds after its creation have passed.</summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public WaitForSecondsRealtime(float time)
        {
            Until = Time.Unscaled + time;
        }

        internal double Until { get; }
    }

    /// <summary>Resumes at the end of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame()
        {
        }
    }

    /// <summary>A background operation (scene load, unload); a coroutine yielding it waits until it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation(bool done = false)
        {
            isDone = done;
        }

        public bool isDone { get; private set; }

        public float progress => isDone ? 1f : 0f;

        internal void Complete() => isDone = true;
    }
}
