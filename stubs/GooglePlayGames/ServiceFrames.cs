// Internal helper of the service stand-ins: runs a callback on the next frame, the way a remote
// service answers after the call has returned.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GooglePlayGames
{
    internal static class ServiceFrames
    {
        private static readonly List<Action> s_pending = new List<Action>();
        private static Pump s_pump;

        internal static void NextFrame(Action action)
        {
            if (s_pump == null)
            {
                var pumpObject = new GameObject("ServiceStandIns");
                UnityEngine.Object.DontDestroyOnLoad(pumpObject);
                s_pump = pumpObject.AddComponent<Pump>();
            }
            s_pending.Add(action);
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                s_pending.Clear();
                s_pump = null;
            };
        }

        private sealed class Pump : MonoBehaviour
        {
            private void Update()
            {
                Action[] due = s_pending.ToArray();
                s_pending.Clear();
                foreach (Action action in due)
                {
                    action();
                }
            }
        }
    }
}
