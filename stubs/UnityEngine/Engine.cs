// A stand-in for the Unity engine, not the engine: only what the game's scripts, the example and the
// tests call, written from those callers. The frame, physics, time, input, scenes and the
// application. The host's side is Engine.RunFrame, SceneManager.AddScene and Input.SetAxis.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroying = new List<Object>();

        /// <summary>
        /// Runs one frame: Start for each script not yet started, then FixedUpdate, the physics
        /// step, Update and LateUpdate; objects destroyed during the frame go at its end, and a scene
        /// asked for loads then.
        /// </summary>
        public static void RunFrame()
        {
            SceneManagement.SceneManager.LoadAsked();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            Call(behaviours, "FixedUpdate");
            Physics.Step();
            Call(behaviours, "Update");
            Call(behaviours, "LateUpdate");
            foreach (GameObject gone in destroying.OfType<GameObject>().ToList())
            {
                Remove(gone);
            }
            destroying.Clear();
            SceneManagement.SceneManager.LoadAsked();
        }

        private static void Call(MonoBehaviour[] behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
            {
                Send(behaviour, message);
            }
        }

        /// <summary>
        /// Calls the message by name, private too, if the script has it; an exception is printed and
        /// the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message, object value = null)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }

        internal static void Remove(GameObject gone)
        {
            gone.destroyed = true;
            gone.components.ForEach(c => c.destroyed = true);
            objects.Remove(gone);
            gone.transform.children.ToList().ForEach(c => Remove(c.gameObject));
            gone.transform.parent = null;
        }
    }

    public static class Physics
    {
        private static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        private static BoxCollider[] Colliders() => Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => Vector3.Distance(position, System.Numerics.Vector3.Clamp(position, c.transform.position - c.size * 0.5f, c.transform.position + c.size * 0.5f)) <= radius).ToArray();
        }

        private static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 apart = System.Numerics.Vector3.Abs(a.transform.position - b.transform.position), reach = (a.size + b.size) * 0.5f;
            return apart.x < reach.x && apart.y < reach.y && apart.z < reach.z;
        }

        /// <summary>
        /// Bodies fall under gravity by their velocity and stop on a solid collider below them; then
        /// overlapping boxes send the trigger and collision messages to both objects.
        /// </summary>
        internal static void Step()
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                BoxCollider box = body.GetComponent<BoxCollider>();
                float bottom = body.transform.position.y - box.size.y / 2;
                body.velocity.y -= 9.81f * Time.fixedDeltaTime;
                body.transform.position += body.velocity * Time.fixedDeltaTime;
                BoxCollider ground = Colliders().FirstOrDefault(c => !c.isTrigger && c.gameObject != body.gameObject && Overlap(c, box) && c.transform.position.y + c.size.y / 2 <= bottom + 0.001f);
                if (ground != null && body.velocity.y < 0)
                {
                    body.transform.position = new Vector3(body.transform.position.x, ground.transform.position.y + (ground.size.y + box.size.y) / 2, body.transform.position.z);
                    body.velocity.y = 0;
                }
            }

            BoxCollider[] all = Colliders();
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    if (all[i].gameObject != all[j].gameObject && Overlap(all[i], all[j]))
                    {
                        now.Add((all[i], all[j]));
                    }
                }
            }
            foreach ((BoxCollider a, BoxCollider b) in now)
            {
                bool trigger = a.isTrigger || b.isTrigger;
                if (!touching.Contains((a, b)))
                {
                    Tell(a, b, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                }
                else if (trigger)
                {
                    Tell(a, b, "OnTriggerStay");
                }
            }
            // A pair whose collider was disabled, deactivated or destroyed just ends, as in Unity.
            foreach ((BoxCollider a, BoxCollider b) in touching.Where(p => !now.Contains(p) && all.Contains(p.Item1) && all.Contains(p.Item2)))
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Tell(a, b, "OnTriggerExit");
                }
            }
            touching = now;
        }

        private static void Tell(BoxCollider a, BoxCollider b, string message)
        {
            bool collision = message == "OnCollisionEnter";
            a.gameObject.SendMessage(message, collision ? new Collision { gameObject = b.gameObject } : b);
            b.gameObject.SendMessage(message, collision ? new Collision { gameObject = a.gameObject } : a);
        }
    }

    /// <summary>
    /// A frame is 0.02 seconds, and so is a physics step.
    /// </summary>
    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);

        /// <summary>
        /// The host's side: holds the axis at that value until it is set again.
        /// </summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public static class Application
    {
        public static int loadedLevel => SceneManagement.SceneManager.loaded;

        public static string loadedLevelName => SceneManagement.SceneManager.scenes[loadedLevel].name;

        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);

        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);

        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                Engine.Send(behaviour, "OnApplicationQuit");
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds the scenes that the host registers, by index in the order they are added.
    /// </summary>
    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> scenes = new List<(string name, Action build)>();
        internal static int loaded = -1;
        private static int asked = -1;

        /// <summary>
        /// The host's side: registers a scene by name with the code that builds it.
        /// </summary>
        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>
        /// The scene loads at the end of the frame, or at the start of the next one.
        /// </summary>
        public static void LoadScene(int index) => asked = index;

        public static void LoadScene(string name) => asked = scenes.FindIndex(s => s.name == name);

        internal static void LoadAsked()
        {
            if (asked < 0)
            {
                return;
            }
            loaded = asked;
            asked = -1;
            Engine.objects.ToList().ForEach(Engine.Remove);
            scenes[loaded].build();
        }
    }
}
