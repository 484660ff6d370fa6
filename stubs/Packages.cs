// Stand-in for Unity's UI, TextMeshPro, event system, scene loading and navigation packages (and NavMeshPlus):
// plain data and behaviour, only what the scripts call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal string scene;
        internal int frames;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeScene;
        static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

        public static Scene GetActiveScene() => new Scene { name = activeScene };
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;

        /// <summary>Progress rises by 0.1 a frame to 0.9; the scene loads in the frame after activation is allowed.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName };
            loading.Add(op);
            return op;
        }

        internal static void Tick()
        {
            foreach (var op in loading.ToList())
            {
                op.progress = Mathf.Min(0.9f, ++op.frames * 0.1f);
                if (op.progress < 0.9f || !op.allowSceneActivation) continue;
                loading.Remove(op);
                op.progress = 1f;
                op.isDone = true;
                Engine.sceneToLoad = op.scene;
            }
        }

        internal static void Reset() => loading.Clear();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Slider : Behaviour
    {
        float current;
        /// <summary>Raised with the new value whenever it changes (the scene wires it to its scripts).</summary>
        public event Events.UnityAction<float> onValueChanged;
        public float value
        {
            get => current;
            set
            {
                // The range here is always 0 to 1, since this stub has no minValue, maxValue or
                // wholeNumbers. Unity's Slider clamps to its own minValue and maxValue.
                value = Mathf.Clamp01(value);
                if (current == value) return;
                current = value;
                onValueChanged?.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        static EventSystem last;
        /// <summary>The scene's event system; while a scene unloads, the one it had.</summary>
        public static EventSystem current => last = FindObjectOfType<EventSystem>() ?? last;
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Only the newly selected object is told of the change. The one selected before gets
            // no OnDeselect in this stub, unlike Unity's event system.
            if (currentSelectedGameObject == selected) return;
            currentSelectedGameObject = selected;
            if (selected != null)
                foreach (var handler in selected.GetComponents<ISelectHandler>()) handler.OnSelect(new BaseEventData(this));
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
}

namespace UnityEngine.AI
{
    /// <summary>Moves straight toward its destination at its speed each frame; the mesh itself is the engine's.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool updateRotation = true, updateUpAxis = true;
        Vector3? destination;
        public Vector3 velocity { get; private set; }
        public Vector3 desiredVelocity => velocity;

        /// <summary>
        /// This stub always returns true. Unity's returns false when the destination request fails.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        internal override void Tick()
        {
            if (destination == null) return;
            Vector3 pos = transform.position, d = destination.Value - pos;
            d.z = 0f;
            float distance = d.magnitude, step = speed * Time.deltaTime;
            velocity = distance < 1e-3f ? Vector3.zero : d / distance * speed;
            if (step == 0f) return;
            transform.position = step >= distance ? new Vector3(destination.Value.x, destination.Value.y, pos.z) : pos + d / distance * step;
        }
    }
}

namespace NavMeshPlus.Components
{
    public class NavMeshSurface : UnityEngine.Behaviour
    {
        /// <summary>How often the surface was baked (the stand-in records the bake; the mesh is the engine's).</summary>
        public int bakeCount { get; private set; }
        public void BuildNavMesh() => bakeCount++;
    }
}

namespace UnityEngine.Tilemaps { internal class Placeholder { } }
namespace UnityEngine.Rendering.VirtualTexturing { internal class Placeholder { } }
namespace UnityEngine.Assertions.Must { internal class Placeholder { } }
