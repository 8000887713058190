// Stand-in for the engine's 2D trigger reports: after each fixed step, OnTriggerEnter2D / Stay2D /
// Exit2D for overlapping collider pairs where one is a trigger and one side has a Rigidbody2D.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Triggers2D
    {
        /// <summary>Two colliders in contact, with the objects each side's messages go to.</summary>
        private sealed class Pair
        {
            internal Collider2D A;
            internal Collider2D B;
            internal List<GameObject> ToA;
            internal List<GameObject> ToB;
        }

        private static List<Pair> s_pairs = new List<Pair>();

        internal static void Reset()
        {
            s_pairs = new List<Pair>();
        }

        /// <summary>Runs after each fixed step: finds the pairs in contact now and reports the changes.</summary>
        internal static void Step()
        {
            List<Collider2D> live = Physics2D.LiveColliders();
            var shapes = new Shape2D[live.Count];
            var bodies = new Rigidbody2D[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                shapes[i] = live[i].WorldShape();
                bodies[i] = live[i].attachedRigidbody;
            }

            var found = new List<Pair>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger)
                        continue;
                    if (bodies[i] == null && bodies[j] == null || ReferenceEquals(bodies[i], bodies[j]))
                        continue;
                    if ((Physics2D.GetLayerCollisionMask(a.gameObject.layer) & (1 << b.gameObject.layer)) == 0)
                        continue;
                    if (shapes[i].Overlaps(shapes[j]))
                        found.Add(new Pair { A = a, B = b, ToA = Receivers(a, bodies[i]), ToB = Receivers(b, bodies[j]) });
                }
            }

            List<Pair> previous = s_pairs;
            s_pairs = found;
            foreach (Pair old in previous)
            {
                if (Find(found, old) == null)
                    Send("OnTriggerExit2D", old);
            }
            foreach (Pair pair in found)
                Send(Find(previous, pair) == null ? "OnTriggerEnter2D" : "OnTriggerStay2D", pair);
        }

        /// <summary>
        /// A trigger's own object and its body's object; for the other side, its body's object, or
        /// its own when it has no body.
        /// </summary>
        private static List<GameObject> Receivers(Collider2D collider, Rigidbody2D body)
        {
            var receivers = new List<GameObject>();
            if (collider.isTrigger || body == null)
                receivers.Add(collider.gameObject);
            if (body != null && (receivers.Count == 0 || !ReferenceEquals(receivers[0], body.gameObject)))
                receivers.Add(body.gameObject);
            return receivers;
        }

        private static Pair Find(List<Pair> pairs, Pair pair)
        {
            return pairs.Find(p => ReferenceEquals(p.A, pair.A) && ReferenceEquals(p.B, pair.B));
        }

        private static void Send(string message, Pair pair)
        {
            foreach (GameObject receiver in pair.ToA)
                Deliver(receiver, message, pair.B);
            foreach (GameObject receiver in pair.ToB)
                Deliver(receiver, message, pair.A);
        }

        private static void Deliver(GameObject receiver, string message, Collider2D other)
        {
            if (!receiver.IsDestroyed && receiver.activeInHierarchy)
                receiver.SendMessage(message, other);
        }
    }
}
