// Stand-in for Unity: rendering components hold data only; the host's `screen` command draws them as text.
// The Animator plays the states the host gives it, drives the one value a state names and sends each state's end event.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
        }
    }

    public class Canvas : Behaviour { }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; }
        /// <summary>A blank sprite of the given size in world units (the host's placeholder art).</summary>
        public Sprite(string name, float width, float height)
        {
            this.name = name;
            bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0));
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        /// <summary>The blank sprite is one unit square, so the bounds are the object's scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0));
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] Color color = Color.white;
        public int particleCount { get; private set; }
        public MainModule main => new MainModule { system = this };

        public void Emit(EmitParams emitParams, int count) => particleCount += count;

        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get => system.color; set => system.color = value.color; }
        }
        public struct MinMaxGradient
        {
            public Color color;
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
        }
        public struct EmitParams
        {
            public Vector3 position;
            public float rotation;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Animator : Behaviour
    {
        public class State
        {
            public string name, endEvent, field;
            public float length, from, to;
        }

        public float speed = 1f;
        [SerializeField] List<State> states = new List<State>();
        State current;
        float normalizedTime;
        bool ended;

        /// <summary>
        /// Host call: a state of this animator, what it lasts, the event sent when it ends, and the float field
        /// of a script on its object that it drives from one value to another over its length, if any.
        /// </summary>
        public void AddState(string name, float length, string endEvent = null, string field = null, float from = 0f, float to = 0f) =>
            states.Add(new State { name = name, length = length, endEvent = endEvent, field = field, from = from, to = to });

        public void Play(string stateName)
        {
            current = states.FirstOrDefault(s => s.name == stateName);
            if (current == null) Debug.LogWarning($"Animator.Play: state '{stateName}' not found on {name}");
            normalizedTime = 0f;
            ended = false;
        }

        /// <summary>Host call: the name of the state it plays, or null.</summary>
        public string stateName => current?.name;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = normalizedTime, state = current?.name };

        internal override void Tick()
        {
            if (current == null) return;
            normalizedTime += Time.deltaTime * speed / current.length;
            if (current.field != null) Drive(current, Mathf.Lerp(current.from, current.to, normalizedTime));
            if (normalizedTime >= 1f && !ended)
            {
                ended = true;
                if (current.endEvent != null) Engine.SendToObject(gameObject, current.endEvent);
            }
        }

        void Drive(State state, float value)
        {
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                var field = script.GetType().GetField(state.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field?.FieldType == typeof(float)) { field.SetValue(script, value); return; }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime;
        public bool IsName(string name) => state != null && state == name;
    }
}
