// A stand-in for the Unity engine, not the engine: only what the game's scripts, the example and the
// tests call, written from those callers. The built-in components; nothing is drawn or heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    /// <summary>
    /// An axis-aligned box of size around its object.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    /// <summary>
    /// Keeps its parameters; a clip's events are fired by the host.
    /// </summary>
    public class Animator : Component
    {
        private readonly Dictionary<string, int> parameters = new Dictionary<string, int>();

        public void SetBool(string name, bool value) => parameters[name] = value ? 1 : 0;

        public bool GetBool(string name) => GetInteger(name) != 0;

        public void SetInteger(string name, int value) => parameters[name] = value;

        public int GetInteger(string name) => parameters.GetValueOrDefault(name);

        public override string ToString() => string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value));
    }

    /// <summary>
    /// Plays until Stop.
    /// </summary>
    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }

        public void PlayOneShot(AudioClip clip) => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public bool enabled = true;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Color color;
    }
}

namespace UnityEngine.AI
{
    /// <summary>
    /// Walks straight to its destination at its speed.
    /// </summary>
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f;
        private bool going;

        public Vector3 destination { get; private set; }

        public void SetDestination(Vector3 target)
        {
            destination = target;
            going = true;
        }

        private void Update()
        {
            if (going)
            {
                float left = Vector3.Distance(transform.position, destination), step = speed * Time.deltaTime;
                transform.position = left <= step ? destination : transform.position + (destination - transform.position) * (step / left);
            }
        }
    }
}
