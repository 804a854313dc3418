// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform and
// MonoBehaviour with their Unity messages, kept in the scene of UnityEngine.SceneManagement.SceneManager.
// A plain stand-in, not a rebuild: only what the game's scripts and the host need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    public class Object {
        string _name = "";
        public string name {
            get { return _name; }
            set { _name = value; SceneManager.NameUsed(value); }
        }

        /// <summary>
        /// Only a null reference is false here. Unity also treats a destroyed object as false.
        /// </summary>
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            // Only a GameObject can be cloned here, and a component passed in fails this cast.
            // Unity accepts a component and returns the copy of it.
            GameObject clone = ((GameObject)original).Clone(null);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }
    }

    public sealed class GameObject : Object {
        readonly List<Component> components = new List<Component>();
        bool activeSelf = true;
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, null) { }

        internal GameObject(string name, Transform parent) {
            transform = new Transform { gameObject = this };
            components.Add(transform);
            this.name = name;
            transform.SetParent(parent);
            SceneManager.Register(this);
        }

        public bool activeInHierarchy {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) { activeSelf = value; }

        /// <summary>Returns the active object of that name; a name the scene never held gets a blank placeholder.</summary>
        public static GameObject Find(string name) {
            GameObject found = SceneManager.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
            if (found == null && !SceneManager.NameHeld(name)) found = new GameObject(name);
            return found;
        }

        public T AddComponent<T>() where T : Component, new() { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// With no matching component this adds a new one. Unity returns null instead.
        /// </summary>
        public T GetComponent<T>() {
            foreach (Component c in components) if (c is T) return (T)(object)c;
            return (T)(object)AddComponent(typeof(T));
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        internal IEnumerable<Component> Components { get { return components; } }

        internal GameObject Clone(Transform parent) {
            GameObject copy = new GameObject(name, parent);
            copy.activeSelf = activeSelf;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components) {
                if (c is Transform) continue;
                Component cc = c.CloneComponent();
                cc.gameObject = copy;
                copy.components.Add(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        internal Component CloneComponent() { return (Component)MemberwiseClone(); }
    }

    public class Behaviour : Component {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a Unity message (Awake, Start, Update, ...) by reflection, as the engine does.</summary>
        public bool SendMessage(string message, params object[] args) {
            MethodInfo m;
            var key = (GetType(), message);
            if (!methods.TryGetValue(key, out m)) {
                // Only this script's own method is called. Unity's SendMessage calls it on every
                // MonoBehaviour of the GameObject and by default logs an error when none has it.
                m = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                methods[key] = m;
            }
            if (m == null) return false;
            try {
                m.Invoke(this, args);
            } catch (TargetInvocationException e) {
                // The engine logs a script's exception and goes on with the next script.
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        readonly HashSet<string> childNamesHeld = new HashSet<string>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        internal void SetParent(Transform p) {
            parent = p;
            if (p != null) { p.children.Add(this); p.childNamesHeld.Add(gameObject.name); }
        }

        public Vector3 position {
            // Parent scale is ignored here. In Unity, a parent's scale also scales the child's
            // offset.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }
        public Quaternion rotation {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }
        public Vector3 localEulerAngles {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }
        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>A child by name; a name the scene never held gets a blank placeholder child.</summary>
        public Transform Find(string n) {
            Transform t = children.FirstOrDefault(c => c.gameObject.name == n);
            if (t == null && childNamesHeld.Add(n)) t = new GameObject(n, this).transform;
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }
        /// <summary>
        /// An index past the last child creates placeholder children up to that index. Unity throws
        /// instead.
        /// </summary>
        public Transform GetChild(int index) {
            while (children.Count <= index) new GameObject("child " + children.Count, this);
            return children[index];
        }

        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

        public void LookAt(Transform target) {
            Vector3 d = target.position - position;
            if (d.sqrMagnitude < 1e-12f) return;
            float yaw = (float)(Math.Atan2(d.x, d.z) * 180.0 / Math.PI);
            float pitch = (float)(-Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180.0 / Math.PI);
            rotation = Quaternion.Euler(pitch, yaw, 0);
        }
    }
}
