// Stand-in for the game engine (not rebuilt): objects, components and the assets that scripts use.
// Only the members that the game's scripts call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;
        internal bool keptOnLoad;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = (object)a == null || a.destroyed;
            bool bIsNull = (object)b == null || b.destroyed;
            if (aIsNull || bIsNull)
                return aIsNull && bIsNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return this == (other as Object);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if ((object)obj != null)
                EngineStandIn.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject gameObject = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
            gameObject.keptOnLoad = true;
        }

        /// <summary>
        /// Accepts only a GameObject: a Component fails the cast here, whereas Unity clones its
        /// object and returns the copy. The clone gets new components of the same types with
        /// default field values and no children, whereas Unity copies field values and the whole
        /// hierarchy.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject prefab = (GameObject)original;
            GameObject clone = new GameObject(prefab.name + "(Clone)");
            foreach (Component component in prefab.components)
            {
                if (!(component is Transform))
                    clone.AddComponent(component.GetType());
            }
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool inScene;
        private bool active = true;
        public int layer;
        public Transform transform;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            this.inScene = inScene;
            if (inScene)
                EngineStandIn.objects.Add(this);
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (inScene && component is MonoBehaviour)
                EngineStandIn.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T)
                    return component as T;
            }
            return null;
        }

        /// <summary>
        /// Includes components on inactive children, unlike Unity, whose overload without
        /// includeInactive skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T)
                    found.Add(component as T);
            }
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        // Calls the method of that name, public or private, on every component of this object.
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (Component component in components.ToArray())
                received |= EngineStandIn.Call(component, methodName, value);
            if (!received)
                Debug.Log("SendMessage " + methodName + " has no receiver on " + name + "!");
        }

        /// <summary>
        /// Matches the name only; Unity reads a name containing '/' as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject gameObject in EngineStandIn.objects)
            {
                if (gameObject.name == name && gameObject.activeInHierarchy)
                    return gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public Renderer renderer
        {
            get { return gameObject.renderer; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine, this);
            if (coroutine.Step())
                EngineStandIn.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    // Runs up to its first yield at once, then a step a frame; a yielded WWW holds it until done.
    public class Coroutine
    {
        private IEnumerator routine;
        internal MonoBehaviour owner;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            this.routine = routine;
            this.owner = owner;
        }

        internal bool isWaiting
        {
            get { return routine.Current is WWW && !((WWW)routine.Current).isDone; }
        }

        internal bool Step()
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log("Exception in coroutine: " + e);
                return false;
            }
        }
    }

    // Enumerates its children, as in the engine.
    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        /// <summary>
        /// Adds only the parent's position and ignores rotation and scale, which Unity applies.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        // The world position is kept when the parent changes.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                if (parentTransform != null)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null)
                    value.children.Add(this);
                position = worldPosition;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;

        /// <summary>
        /// Returns the shared material itself, unlike Unity, which gives each renderer its own copy
        /// on first read.
        /// </summary>
        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Font font;
        public float lineSpacing = 1;
        public float characterSize = 1;
        public Color color = Color.white;
        public TextAnchor anchor;
        public TextAlignment alignment;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Font : Object
    {
        public Material material = new Material();
    }

    public class TextAsset : Object
    {
        public string text;
    }
}
