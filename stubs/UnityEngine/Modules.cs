// Stands in for Unity's modules that the scripts call: Time, Input, PlayerPrefs (kept in a file in the
// persistent data path), Application, Screen, Debug (to the console: standard error), Resources (images
// under dataPath/Resources), Network (this machine), Physics (rays against MeshColliders), Camera,
// rendering objects (Renderer, Material, Texture2D through StbImageSharp, Sprite, Mesh), Canvas, audio
// (AudioSource, AudioClip, WWW). Nothing is drawn and nothing is heard: no renderer or sound device here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1
    }

    // Input for the current frame, as the host set it before the frame (Host.Press, Host.Button...).
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>();
        internal static readonly HashSet<string> buttonsUp = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool anyKeyDown { get { return keysDown.Count > 0 || buttonsDown.Count > 0; } }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }

        public static float GetAxis(string axisName)
        {
            // keysDown is cleared every frame by NextFrame, so an arrow key moves the axis only in
            // the frame it is pressed, and it jumps straight to -1, 0 or 1. Unity's Horizontal and
            // Vertical axes follow held keys and ramp smoothly.
            float keys = axisName == "Horizontal" ? Key(KeyCode.RightArrow) - Key(KeyCode.LeftArrow)
                : axisName == "Vertical" ? Key(KeyCode.UpArrow) - Key(KeyCode.DownArrow) : 0;
            return keys != 0 ? keys : axes.TryGetValue(axisName, out float v) ? v : 0;
        }

        static float Key(KeyCode key) { return keysDown.Contains(key) ? 1 : 0; }

        internal static void NextFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, int> Values()
        {
            if (values == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = File.Exists(FilePath)
                    ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1], CultureInfo.InvariantCulture))
                    : new Dictionary<string, int>();
            }
            return values;
        }

        internal static void Reset() { values = null; }

        public static int GetInt(string key, int defaultValue)
        {
            return Values().TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values()[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer, OSXPlayer, LinuxPlayer, Android, IPhonePlayer, WindowsEditor, LinuxEditor
    }

    // persistentDataPath, dataPath and platform are set by the host; Quit is seen by the host (Host.QuitRequested).
    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Torrador");
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string productName { get { return "Torrador"; } }
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return currentResolution.width; } }
        public static int height { get { return currentResolution.height; } }
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1280, height = 720, refreshRate = 60 };
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        /// <summary>
        /// Does nothing here, whereas in Unity it pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public static class Resources
    {
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(Application.dataPath, "Resources", path);
            // Only image files come back, each as a Texture2D; any type that a Texture2D cannot be
            // assigned to gives an empty array. Unity's LoadAll returns every asset of the
            // requested type in the folder.
            if (!Directory.Exists(folder) || !systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
            {
                return new Object[0];
            }
            List<Object> found = new List<Object>();
            foreach (string file in Directory.GetFiles(folder).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
            {
                Texture2D tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file)))
                {
                    tex.name = Path.GetFileNameWithoutExtension(file);
                    found.Add(tex);
                }
            }
            return found.ToArray();
        }
    }

    public struct NetworkPlayer
    {
        /// <summary>
        /// A fixed loopback address here, whereas Unity reports this machine's own network address.
        /// </summary>
        public string ipAddress { get { return "127.0.0.1"; } }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider?.transform; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (MeshCollider collider in Object.FindObjectsOfType<MeshCollider>())
            {
                Mesh mesh = collider.sharedMesh;
                if (!collider.enabled || mesh == null || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                int[] triangles = mesh.triangles;
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = collider.transform.TransformPoint(mesh.vertices[triangles[i]]);
                    Vector3 b = collider.transform.TransformPoint(mesh.vertices[triangles[i + 1]]);
                    Vector3 c = collider.transform.TransformPoint(mesh.vertices[triangles[i + 2]]);
                    Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
                    float facing = Vector3.Dot(ray.direction, normal);
                    if (facing >= 0)
                    {
                        continue; // back face: a mesh collider is one-sided
                    }
                    float t = Vector3.Dot(a - ray.origin, normal) / facing;
                    Vector3 p = ray.GetPoint(t);
                    bool inside = Vector3.Dot(Vector3.Cross(b - a, p - a), normal) >= 0
                        && Vector3.Dot(Vector3.Cross(c - b, p - b), normal) >= 0
                        && Vector3.Dot(Vector3.Cross(a - c, p - c), normal) >= 0;
                    if (inside && t >= 0 && t <= maxDistance && t < hitInfo.distance)
                    {
                        hitInfo = new RaycastHit { point = p, normal = normal, distance = t, collider = collider };
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4
    }

    public enum StereoTargetEyeMask
    {
        None, Left, Right, Both
    }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;

        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); } }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        /// <summary>
        /// Lowering the count keeps the extra submeshes here, whereas in Unity setting a smaller
        /// subMeshCount drops the submeshes beyond it.
        /// </summary>
        public int subMeshCount { get { return subMeshes.Count; } set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); } }
        public int[] triangles { get { return subMeshes.SelectMany(s => s).ToArray(); } set { subMeshes = new List<int[]> { value }; } }
        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }

        internal Mesh Copy()
        {
            return new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), normals = (Vector3[])normals.Clone(), subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToList() };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        Mesh instance;

        // Like Unity: the filter's own copy of its shared mesh, made on first use.
        public Mesh mesh
        {
            get
            {
                if (instance == null && sharedMesh != null)
                {
                    instance = sharedMesh.Copy();
                    sharedMesh = instance;
                }
                return instance;
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is ignored and not stored, unlike Unity, whose sprites keep their
            // pivot.
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        Material instance;

        // Like Unity: the renderer's own copy of its shared material, made on first use.
        public Material material
        {
            get
            {
                if (instance == null)
                {
                    instance = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                    sharedMaterial = instance;
                }
                return instance;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum RenderMode
    {
        ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.WorldSpace;
        public Camera worldCamera;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public static class AudioSettings
    {
        // the output device's rate: set by the host
        public static int outputSampleRate { get; set; } = 48000;
    }

    public enum AudioDataLoadState
    {
        Unloaded, Loading, Loaded, Failed
    }

    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true from then on, because nothing here advances playback, whereas
            // in Unity it turns false once a non-looping clip has finished.
            isPlaying = clip != null;
        }
    }

    public class WWW : IDisposable
    {
        readonly string url;
        public WWW(string url) { this.url = url; }

        public AudioClip GetAudioClip(bool threeD)
        {
            // Reads only a local file path from the URL, synchronously, through the loader, and
            // ignores threeD. Unity's WWW downloads the clip asynchronously and also accepts
            // remote URLs.
            return RuntimeAudioClipLoader.Manager.Load(new Uri(url).LocalPath, false, false, false);
        }

        public void Dispose() { }
    }
}
