// Stand-in for the Unity engine: the objects, components and player loop that src/ and the start use.
// The host builds the scene in code and calls PlayerLoop.Frame once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)PlayerLoop.Call(this, methodName));
        }

        /// <summary>
        /// This returns nothing, unlike Unity, which returns a Coroutine handle that can be
        /// stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            PlayerLoop.Coroutine coroutine = new PlayerLoop.Coroutine();
            coroutine.stack.Push(routine);

            if (coroutine.Step())
            {
                PlayerLoop.coroutines.Add(coroutine);
            }
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        private List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            return PlayerLoop.objects.FirstOrDefault(a => a.activeSelf && a.name == name);
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
            // behaviours.
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal IEnumerable<MonoBehaviour> Behaviours()
        {
            return components.OfType<MonoBehaviour>();
        }

        // Awake runs as the component is added
        public T AddComponent<T>() where T : Component, new()
        {
            // Awake runs here even when the object is inactive, where Unity waits until the object
            // is activated; Unity also refuses components created with new.
            T component = new T { gameObject = this };
            components.Add(component);
            PlayerLoop.Call(component, "Awake");
            return component;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        private Transform parentTransform;
        private List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform = value;
                // The old parent keeps this child in its list, and a null parent throws here;
                // Unity removes the child from its old parent and treats null as the scene root.
                value.children.Add(this);
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    // The engine's frames: Start before a component's first Update, then Update, then the coroutines
    public static class PlayerLoop
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        private static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        internal class Coroutine
        {
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitingFor;
            public float waited;

            // Runs to the next yield, a yielded IEnumerator to its end first; false once it is over
            public bool Step()
            {
                while (stack.Count > 0)
                {
                    if (!stack.Peek().MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }

                    if (stack.Peek().Current is IEnumerator inner)
                    {
                        stack.Push(inner);
                        continue;
                    }

                    waitingFor = stack.Peek().Current;
                    waited = 0;
                    return true;
                }

                return false;
            }
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            List<Coroutine> running = coroutines.ToList();
            List<MonoBehaviour> behaviours = objects.Where(a => a.activeSelf).SelectMany(a => a.Behaviours()).ToList();

            foreach (MonoBehaviour behaviour in behaviours.Where(a => started.Add(a)))
            {
                if (Call(behaviour, "Start") is IEnumerator routine)
                {
                    behaviour.StartCoroutine(routine);
                }
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(a => a.gameObject.activeSelf))
            {
                Call(behaviour, "Update");
            }

            foreach (Coroutine coroutine in running)
            {
                if (coroutine.waitingFor is WWW www && !www.isDone)
                {
                    continue;
                }

                if (coroutine.waitingFor is WaitForSeconds wait && (coroutine.waited += deltaTime) < wait.seconds)
                {
                    continue;
                }

                if (!coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            started.Clear();
        }

        internal static object Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero = new Vector3();

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity = new Quaternion { w = 1 };

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            Quaternion q = new Quaternion { x = a.x + (b.x - a.x) * t, y = a.y + (b.y - a.y) * t, z = a.z + (b.z - a.z) * t, w = a.w + (b.w - a.w) * t };
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion { x = q.x / length, y = q.y / length, z = q.z / length, w = q.w / length };
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static string persistentDataPath;
    }

    // An HTTP GET; WWW_HOST=host:port sends it to that host and port, path and query kept
    public class WWW
    {
        private static HttpClient client = new HttpClient();

        public string text = string.Empty;
        public byte[] bytes = new byte[0];
        public string error;
        public volatile bool isDone;

        public WWW(string url)
        {
            UriBuilder uri = new UriBuilder(url);
            string host = Environment.GetEnvironmentVariable("WWW_HOST");

            if (!string.IsNullOrEmpty(host))
            {
                uri.Host = host.Split(':')[0];
                uri.Port = int.Parse(host.Split(':')[1]);
            }

            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(uri.Uri);
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    text = System.Text.Encoding.UTF8.GetString(bytes);

                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }

                isDone = true;
            });
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AnimationClip : Object
    {
    }

    public enum PlayMode
    {
        StopSameLayer,
        StopAll
    }

    public class Animation : Component
    {
        public AnimationClip clip;
        private AnimationClip playing;
        private Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            clips[newName] = clip;
        }

        public AnimationClip GetClip(string name)
        {
            return clips.GetValueOrDefault(name);
        }

        public bool Play(PlayMode mode)
        {
            // Nothing ever ends a clip here, so IsPlaying stays true for the last clip played; in
            // Unity it turns false once a clip that does not loop is over.
            playing = clip;
            return clip != null;
        }

        public bool IsPlaying(string name)
        {
            return playing != null && playing.name == name;
        }
    }

    // The host sets touching, standing for the physics contact
    public class BoxCollider2D : Component
    {
        public bool touching;

        public bool IsTouchingLayers()
        {
            return touching;
        }
    }

    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active;

        public static SocialPlatforms.ILocalUser localUser
        {
            // Active starts as null here, so localUser throws until a platform is set; Unity
            // supplies a default platform.
            get { return Active.localUser; }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface ILocalUser
    {
        string userName { get; }

        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private List<Action> listeners = new List<Action>();

            public void AddListener(Action call)
            {
                listeners.Add(call);
            }

            public void Invoke()
            {
                listeners.ForEach(a => a());
            }
        }
    }
}
