// Stands in for UnityEngine.SceneManagement and AsyncOperation. A scene's content comes from the
// builder the host registered under its name (Host.AddScene), as Unity would read a scene file: all its
// objects are made first, then woken (Awake/OnEnable), then sceneLoaded is raised, Start comes before
// their first Update. Every load and unload completes on a later frame than the one that asked for it;
// an async load waits for allowSceneActivation. New objects go to the active scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int requestedFrame;
        internal Action complete;
        public bool isDone { get; internal set; }
        public bool allowSceneActivation = true;
        /// <summary>
        /// Progress here jumps from 0 to 0.9 on the frame after the request, then to 1 when done.
        /// Unity advances it gradually while loading, and likewise holds it at 0.9 while
        /// allowSceneActivation is false.
        /// </summary>
        public float progress { get { return isDone ? 1f : Time.frameCount > requestedFrame ? 0.9f : 0f; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal class SceneData
    {
        internal string name;
        internal bool loaded;
    }

    public struct Scene
    {
        internal SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data?.name; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public bool IsValid() { return data != null; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Engine.objects.Where(g => d != null && g.sceneData == d && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static SceneData active;
        static SceneData dontDestroyOnLoad;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Reset()
        {
            builders.Clear();
            loaded.Clear();
            operations.Clear();
            active = null;
            dontDestroyOnLoad = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }

        internal static SceneData DontDestroyOnLoadScene()
        {
            if (dontDestroyOnLoad == null)
            {
                dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", loaded = true };
                loaded.Add(dontDestroyOnLoad);
            }
            return dontDestroyOnLoad;
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(loaded.FirstOrDefault(s => s.name == name));
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            active = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            return Queue(() => Load(sceneName, build, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = loaded.FirstOrDefault(s => s.name == sceneName);
            // Unlike Unity, which refuses to unload the last loaded scene and returns null, this
            // stub queues the unload of any loaded scene it finds by name.
            return scene == null ? null : Queue(() => Unload(scene));
        }

        static AsyncOperation Queue(Action complete)
        {
            AsyncOperation op = new AsyncOperation { requestedFrame = Time.frameCount, complete = complete };
            operations.Add(op);
            return op;
        }

        internal static void RunOperations()
        {
            foreach (AsyncOperation op in operations.ToList())
            {
                // Each operation here completes on its own. In Unity, an async load held back by
                // allowSceneActivation being false also holds back the operations queued after it.
                if (op.requestedFrame < Time.frameCount && op.allowSceneActivation)
                {
                    operations.Remove(op);
                    op.isDone = true;
                    op.complete();
                }
            }
        }

        static void Load(string name, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in loaded.Where(s => s != dontDestroyOnLoad).ToList())
                {
                    Unload(old);
                }
            }
            SceneData scene = new SceneData { name = name };
            Engine.building = scene;
            try
            {
                build();
            }
            finally
            {
                Engine.building = null;
            }
            scene.loaded = true;
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active == null)
            {
                active = scene;
            }
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                Engine.WakeHierarchy(root);
            }
            Host.Raise(sceneLoaded, new Scene(scene), mode);
        }

        internal static void Unload(SceneData scene)
        {
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                Engine.DestroyNow(root);
            }
            scene.loaded = false;
            loaded.Remove(scene);
            if (active == scene)
            {
                active = loaded.FirstOrDefault(s => s != dontDestroyOnLoad);
            }
            Host.Raise(sceneUnloaded, new Scene(scene));
        }
    }
}
