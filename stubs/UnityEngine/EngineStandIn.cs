// Stand-in for the game engine (not rebuilt): the frame loop, taps and resource loading.
// AddComponent runs Awake; the next frame runs Start, then Update runs every frame; coroutines
// step once a frame; objects given to Destroy go at the end of the frame.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineStandIn
    {
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();

        // Calls a method of that name, public or private, declared on the component's class or a base.
        internal static bool Call(Component component, string methodName, object value = null)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int parameterCount = method.GetParameters().Length;
                    if (method.Name != methodName || parameterCount > 1 || (parameterCount == 0 && value != null))
                        continue;
                    try
                    {
                        method.Invoke(component, parameterCount == 0 ? null : new object[] { value });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.Log("Exception in " + type.Name + "." + methodName + ": " + e.InnerException);
                    }
                    return true;
                }
            }
            return false;
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour && ((MonoBehaviour)component).enabled)
                        behaviours.Add((MonoBehaviour)component);
                }
            }
            return behaviours;
        }

        /// <summary>
        /// Only Start and Update are called here; Unity also calls LateUpdate every frame and
        /// FixedUpdate on its fixed step, which this stub never does.
        /// </summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                if (!behaviour.started && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                if (behaviour.started && !behaviour.destroyed)
                    Call(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.owner.destroyed || (!coroutine.isWaiting && !coroutine.Step()))
                    coroutines.Remove(coroutine);
            }
            foreach (Object obj in destroyQueue.ToArray())
                DestroyNow(obj);
            destroyQueue.Clear();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                RunFrame();
        }

        // Runs frames until no coroutine is left (web requests included), ten seconds at most.
        public static void RunUntilIdle()
        {
            DateTime limit = DateTime.Now.AddSeconds(10);
            do
            {
                RunFrame();
                if (coroutines.Count > 0)
                    Thread.Sleep(2);
            }
            while (coroutines.Count > 0 && DateTime.Now < limit);
            RunFrame();
        }

        // A tap on the object of that name, delivered as the engine does (OnMouseUpAsButton).
        public static bool Tap(string objectName)
        {
            // Unlike Unity, which sends OnMouseUpAsButton only to an object whose collider was
            // pressed and released under the pointer, this stub needs only the name; colliders and
            // position play no part.
            GameObject tapped = GameObject.Find(objectName);
            if (tapped == null)
                return false;
            foreach (Component component in tapped.components.ToArray())
                Call(component, "OnMouseUpAsButton");
            return true;
        }

        /// <summary>
        /// Destroying here only marks objects and drops them from the lists; unlike Unity, neither
        /// OnDisable nor OnDestroy is ever called.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject == null)
            {
                Component component = obj as Component;
                if ((object)component != null)
                    component.gameObject.components.Remove(component);
                obj.destroyed = true;
                return;
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
                DestroyNow(child.gameObject);
            gameObject.transform.parent = null;
            objects.Remove(gameObject);
            foreach (Component component in gameObject.components)
                component.destroyed = true;
            gameObject.destroyed = true;
        }

        // Loading a level unloads every object not kept by DontDestroyOnLoad.
        internal static void UnloadScene()
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject.keptOnLoad && gameObject.transform.parent == null)
                    DestroyNow(gameObject);
            }
        }

        // Destroys every object and coroutine, as quitting the player does.
        public static void Reset()
        {
            foreach (GameObject gameObject in objects.ToArray())
                DestroyNow(gameObject);
            coroutines.Clear();
            destroyQueue.Clear();
        }
    }

    // Assets are files under Resources/ beside the build: .txt is a TextAsset, .png a Material whose
    // texture has the image's size, .ttf a Font, and .prefab an object whose lines name its components.
    public static class Resources
    {
        private static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// The type argument is ignored here: the first file with that name is returned whatever
        /// its kind, whereas Unity returns only an asset of the requested type, or null.
        /// </summary>
        public static Object Load(string path, Type type = null)
        {
            Object asset;
            if (loaded.TryGetValue(path, out asset))
                return asset;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*") : new string[0];
            if (files.Length == 0)
                return null;
            string file = files[0];
            switch (Path.GetExtension(file))
            {
                case ".txt":
                    asset = new TextAsset { text = File.ReadAllText(file) };
                    break;
                // Unity loads an image as a Texture2D, not as the Material this stub returns.
                case ".png":
                    byte[] image = File.ReadAllBytes(file);
                    Texture texture = new Texture { width = BinaryPrimitives.ReadInt32BigEndian(image.AsSpan(16)), height = BinaryPrimitives.ReadInt32BigEndian(image.AsSpan(20)) };
                    asset = new Material { mainTexture = texture };
                    break;
                case ".ttf":
                    asset = new Font();
                    break;
                case ".prefab":
                    GameObject prefab = new GameObject(Path.GetFileName(path), false);
                    foreach (string typeName in File.ReadAllLines(file))
                    {
                        if (typeName.Trim().Length > 0)
                            prefab.AddComponent(FindType(typeName.Trim()));
                    }
                    asset = prefab;
                    break;
            }
            asset.name = Path.GetFileName(path);
            loaded[path] = asset;
            return asset;
        }

        private static Type FindType(string typeName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            throw new TypeLoadException("No component type " + typeName);
        }
    }
}
