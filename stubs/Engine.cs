/*
 * Stand-in for the Unity engine's player loop, which the start drives frame by frame. A frame is
 * 1/60 s of real time, scaled by Time.timeScale: Start where due, fixed steps of Time.fixedDeltaTime
 * (FixedUpdate, gravity on non-kinematic rigidbodies, trigger detection), Update, coroutines,
 * tweens, playing audio, then what Destroy marked leaves the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60;

        /// <summary>Every GameObject made, prefabs' included.</summary>
        public static List<GameObject> Objects = new List<GameObject>();

        /// <summary>What happened through the stand-ins: sounds, addresses, ads, warnings and errors.</summary>
        public static List<string> Log = new List<string>();

        /// <summary>Mouse button 0 is down in this frame.</summary>
        public static bool Tapped;

        /// <summary>Scaled seconds since the start; RealNow counts real ones.</summary>
        public static double Now;
        static double RealNow;

        static double fixedTime;
        static List<(IEnumerator routine, double until, bool real)> routines = new List<(IEnumerator, double, bool)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>The active objects of the scene, prefabs left out.</summary>
        public static List<GameObject> Live() => Objects.Where(o => o.inScene && o.activeInHierarchy).ToList();

        static List<T> Live<T>() => Live().SelectMany(o => o.components.OfType<T>()).ToList();

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++) Frame();
        }

        public static void Frame()
        {
            double scaled = FrameTime * Time.timeScale;
            Now += scaled;
            RealNow += FrameTime;
            fixedTime += scaled;
            for (; fixedTime >= Time.fixedDeltaTime - 1e-6; fixedTime -= Time.fixedDeltaTime)
            {
                Call("FixedUpdate");
                foreach (var body in Live<Rigidbody>().Where(b => !b.isKinematic))
                {
                    body.velocity.y -= 9.81f * Time.fixedDeltaTime;
                    body.transform.position += body.velocity * Time.fixedDeltaTime;
                }
                Triggers();
            }
            Call("Update");
            foreach (var r in routines.ToList())
                if ((r.real ? RealNow : Now) + 1e-6 >= r.until)
                {
                    routines.Remove(r);
                    Resume(r.routine);
                }
            DG.Tweening.ShortcutExtensions.Advance((float)scaled);
            foreach (var source in Live<AudioSource>().Where(s => s.isPlaying))
            {
                source.time += FrameTime;
                source.isPlaying = source.time < source.clip.length;
                if (!source.isPlaying) source.time = 0;
            }
            foreach (var o in Objects.ToList())
            {
                o.components.RemoveAll(c => c.destroyed);
                if (!o.dead) continue;
                if (o.transform.parent?.gameObject.dead == false) o.transform.parent.children.Remove(o.transform);
                Objects.Remove(o);
            }
        }

        /// <summary>Runs the routine up to its next yield and keeps it waiting there.</summary>
        internal static void Resume(IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            if (routine.Current is WaitForSecondsRealtime real) routines.Add((routine, RealNow + real.seconds, true));
            else routines.Add((routine, Now + ((routine.Current as WaitForSeconds)?.seconds ?? 0), false));
        }

        /// <summary>Calls the method on every active MonoBehaviour, after Start on those that have not started.</summary>
        static void Call(string method)
        {
            foreach (var b in Live<MonoBehaviour>().Where(b => !b.started && b.enabled))
            {
                b.started = true;
                Invoke(b, "Start");
            }
            foreach (var b in Live<MonoBehaviour>())
                if (b.isActiveAndEnabled) Invoke(b, method);
        }

        /// <summary>Scripts' lifecycle methods are private, so they are found by name.</summary>
        internal static void Invoke(Component c, string method, params object[] args) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);

        /// <summary>OnTriggerEnter on both objects when two enabled colliders begin to overlap.</summary>
        static void Triggers()
        {
            var colliders = Live<Collider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if (Overlap(colliders[i], colliders[j])) now.Add((colliders[i], colliders[j]));
            var entered = now.Except(touching).ToList();
            touching = now;
            foreach (var (a, b) in entered)
            {
                foreach (var m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Invoke(m, "OnTriggerEnter", b);
                foreach (var m in b.gameObject.components.OfType<MonoBehaviour>().ToList()) Invoke(m, "OnTriggerEnter", a);
            }
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 d = a.transform.position - b.transform.position, sa = a.transform.lossyScale, sb = b.transform.lossyScale;
            return Math.Abs(d.x) * 2 < Math.Abs(sa.x) + Math.Abs(sb.x)
                && Math.Abs(d.y) * 2 < Math.Abs(sa.y) + Math.Abs(sb.y)
                && Math.Abs(d.z) * 2 < Math.Abs(sa.z) + Math.Abs(sb.z);
        }
    }
}
