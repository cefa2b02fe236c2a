// Stand-in for UnityEngine, the Unity host: its objects, components and the frame loop that runs
// their messages and coroutines. Only the members the project and its start call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        public string name;

        internal bool destroyed;

        /// <summary>
        /// Like Unity's, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroys at once: OnDisable and OnDestroy run before this returns.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;

            if (obj is GameObject go)
            {
                foreach (Component component in go.components.ToArray()) Destroy(component);
                GameObject.all.Remove(go);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                {
                    if (behaviour.isActiveAndEnabled) behaviour.Send("OnDisable");
                    behaviour.Send("OnDestroy");
                }
            }

            obj.destroyed = true;
        }

        /// <summary>
        /// Copies a GameObject with its components, named "Name(Clone)" and active.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = original.transform.position;
            copy.transform.localScale = original.transform.localScale;

            foreach (Component component in original.components)
            {
                if (component is Transform) continue;
                Component clone = (Component)component.MemberwiseClone();
                clone.awoken = false;
                copy.Attach(clone);
            }

            return copy;
        }
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public static GameObject Find(string name)
        {
            return all.Find(go => go.activeSelf && go.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Attach(new T());
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found) return found;
            }

            return default;
        }

        /// <summary>
        /// Activating wakes the components that have not woken yet (Awake, then OnEnable), and
        /// enables the others; deactivating disables them.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;

            foreach (Component component in components.ToArray())
            {
                if (value) Wake(component);
                else if (component is MonoBehaviour behaviour && behaviour.awoken && behaviour.enabled) behaviour.Send("OnDisable");
            }
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;

            // Like Unity's serializer, a public or [SerializeField] List<> field is never left null.
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.FieldType.IsGenericType
                    && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) && field.GetValue(component) == null)
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }

            components.Add(component);
            if (activeSelf) Wake(component);
            return component;
        }

        static void Wake(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.destroyed) return;

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
                PlayerLoop.starting.Add(behaviour);
            }

            if (behaviour.isActiveAndEnabled) behaviour.Send("OnEnable");
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeSelf;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.Start(this, routine);

        public static void print(object message) => Debug.Log(message);

        /// <summary>
        /// Calls a message by name, private ones too, the most derived class's winning; like
        /// Unity, an exception it throws is logged and the frame goes on.
        /// </summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;

                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException exception)
                {
                    Debug.LogException(exception.InnerException);
                }
                return;
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// The host's frame loop: Run plays frames of a fixed step over a span of game time, with no
    /// sleeping. Each frame runs the pending Starts, then FixedUpdate and Update, then the
    /// coroutines whose wait is over.
    /// </summary>
    public static class PlayerLoop
    {
        public const float step = 0.02f;

        static long frame;

        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();

        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        static double time => frame * (double)step;

        public static void Run(float seconds)
        {
            for (long end = frame + (long)Math.Round(seconds / step); frame < end; frame++)
            {
                foreach (MonoBehaviour behaviour in starting.ToArray())
                {
                    if (behaviour.destroyed) starting.Remove(behaviour);
                    if (!behaviour.isActiveAndEnabled) continue;
                    starting.Remove(behaviour);
                    behaviour.Send("Start");
                }

                SendToAll("FixedUpdate");
                SendToAll("Update");

                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (coroutine.resumeAt <= time + 1e-6) Resume(coroutine);
                }
            }
        }

        static void SendToAll(string message)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.isActiveAndEnabled && !starting.Contains(behaviour))
                        behaviour.Send(message);
                }
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Resume(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Runs an action on the next frame; the ad stand-ins answer through it, as a native ad
        /// screen answers once it is closed.
        /// </summary>
        internal static void Later(Action action)
        {
            Start(null, NextFrame(action));
        }

        static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }

        /// <summary>
        /// Runs a coroutine up to its next yield: null, or anything else but WaitForSeconds, waits
        /// for the next frame. It ends with its owner, or when it throws.
        /// </summary>
        static void Resume(Coroutine coroutine)
        {
            bool running = false;

            try
            {
                running = ((object)coroutine.owner == null || !coroutine.owner.destroyed) && coroutine.routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            if (!running)
            {
                coroutines.Remove(coroutine);
                return;
            }

            coroutine.resumeAt = time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : step);
        }

        internal static void Clear()
        {
            starting.Clear();
            coroutines.Clear();
        }
    }
}
