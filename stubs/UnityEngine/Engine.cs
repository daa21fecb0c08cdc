// Stands in for Unity's player loop: what the engine does between the scripts. Per frame (Host.Frame):
// scene operations queued on an earlier frame complete (build, Awake/OnEnable, sceneLoaded), Start before
// the first Update, FixedUpdate at its fixed step, Update, coroutines and Invoke, OnAudioFilterRead, then
// destroyed objects go (OnDisable, OnDestroy). Messages are found by reflection like Unity's; an exception
// in one is printed and kept in Host.Errors, and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static SceneData building;
        internal static float fixedTimeLeft;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static SceneData SceneForNewObject()
        {
            if (building != null)
            {
                return building;
            }
            if (SceneManager.active == null)
            {
                SceneManager.active = new SceneData { name = "Untitled", loaded = true };
                SceneManager.loaded.Add(SceneManager.active);
            }
            return SceneManager.active;
        }

        // An object in a loaded scene (not a prefab, not in a scene still being built).
        internal static bool IsLive(GameObject go) { return go.sceneData != null && go.sceneData.loaded && !go.destroyed; }

        static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && (x.GetParameters().Length == 0 || name == "OnAudioFilterRead"));
                }
                messages[(type, name)] = m;
            }
            return m;
        }

        internal static void Send(Component target, string name, params object[] args)
        {
            MethodInfo m = Message(target.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        internal static void Report(Exception e)
        {
            Host.Errors.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
            {
                foreach (GameObject g in Hierarchy(child.gameObject))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<Object> Find(Type type)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (!IsLive(go) || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToList())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        static IEnumerable<Behaviour> Running()
        {
            return objects.Where(g => IsLive(g) && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Behaviour>())
                .Where(b => b.enabled && !b.destroyed).ToList();
        }

        // Awake, then OnEnable when enabled: what Unity does to a component of an active object.
        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed)
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            UpdateEnabled(b);
        }

        internal static void UpdateEnabled(Behaviour b)
        {
            if (!b.awoken || !IsLive(b.gameObject))
            {
                return;
            }
            bool on = b.enabled && b.gameObject.activeInHierarchy && !b.destroyed;
            if (on != b.onEnableCalled)
            {
                b.onEnableCalled = on;
                Send(b, on ? "OnEnable" : "OnDisable");
            }
        }

        internal static void WakeHierarchy(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root))
            {
                if (!go.activeInHierarchy || !IsLive(go))
                {
                    continue;
                }
                foreach (Component c in go.components.ToList())
                {
                    Wake(c);
                }
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            bool was = go.activeInHierarchy;
            go.activeSelfValue = value;
            ActiveChanged(go, was);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (!IsLive(go) || go.activeInHierarchy == was)
            {
                return;
            }
            if (!was)
            {
                WakeHierarchy(go);
                return;
            }
            foreach (GameObject g in Hierarchy(go))
            {
                foreach (Behaviour b in g.components.OfType<Behaviour>())
                {
                    UpdateEnabled(b);
                }
                foreach (Coroutine c in coroutines.Where(c => c.owner.gameObject == g))
                {
                    c.done = true;
                }
            }
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            foreach (GameObject g in Hierarchy(go))
            {
                g.sceneData = scene;
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.SetParent(null);
            MoveToScene(go, SceneManager.DontDestroyOnLoadScene());
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null)
            {
                toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is Component component)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }
            if (obj is GameObject go)
            {
                foreach (GameObject g in Hierarchy(go).Reverse())
                {
                    foreach (Component c in g.components)
                    {
                        DestroyComponent(c);
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
                Send(b, "OnDestroy");
            }
            c.destroyed = true;
            foreach (Coroutine routine in coroutines.Where(r => r.owner == (object)c))
            {
                routine.done = true;
            }
        }

        internal static Object Instantiate(Object original, Transform parent, Vector3 position, Quaternion rotation, bool placeInWorld)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
            {
                Serializer.CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            SceneData scene = parent != null ? parent.gameObject.sceneData : SceneForNewObject();
            MoveToScene(copy, scene);
            if (parent != null)
            {
                copy.transform.parentValue = parent;
                parent.children.Add(copy.transform);
            }
            if (placeInWorld)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            if (IsLive(copy) && copy.activeInHierarchy)
            {
                WakeHierarchy(copy);
            }
            return map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform, null);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelfValue;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.parentValue = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component c in source.components.Skip(1))
            {
                Component cc = Serializer.Create(c.GetType());
                cc.gameObjectValue = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                Clone(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.resumeAt = current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                c.waitFor = current is AsyncOperation op ? (() => op.isDone)
                    : current is Coroutine other ? (() => other.done)
                    : (Func<bool>)null;
                return;
            }
        }

        internal static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            SceneManager.RunOperations();

            foreach (Behaviour b in Running().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }

            // There is no Time.maximumDeltaTime cap here, unlike Unity, so a long frame runs every
            // FixedUpdate that fits. For example, a fixedDeltaTime of 0.02 and a frame of 0.05
            // give two calls and carry 0.01 over.
            for (fixedTimeLeft += deltaTime; fixedTimeLeft >= Time.fixedDeltaTime; fixedTimeLeft -= Time.fixedDeltaTime)
            {
                SendToRunning("FixedUpdate");
            }
            SendToRunning("Update");

            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && Time.time >= c.resumeAt && (c.waitFor == null || c.waitFor()))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);

            // OnAudioFilterRead is called once per frame on the main thread with one frame's worth
            // of zeroed stereo samples, always two channels. For example, 0.05 s at 48000 Hz gives
            // an array of 4800 floats. Unity calls it on the audio thread in DSP-buffer-sized
            // blocks, with the output's channel count.
            int samples = (int)(deltaTime * AudioSettings.outputSampleRate);
            foreach (Behaviour b in Running().Where(b => b.started && Message(b.GetType(), "OnAudioFilterRead") != null))
            {
                Send(b, "OnAudioFilterRead", new float[samples * 2], 2);
            }

            List<Object> destroying = toDestroy.ToList();
            toDestroy.Clear();
            destroying.ForEach(DestroyNow);
            Input.NextFrame();
        }

        static void SendToRunning(string message)
        {
            foreach (Behaviour b in Running().Where(b => b.started))
            {
                if (b.isActiveAndEnabled && !b.destroyed)
                {
                    Send(b, message);
                }
            }
        }
    }
}
