// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: only the members that
// src/ calls, plus the few that the host (the example and the tests) needs to do the engine's part.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StbImageSharp;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Copy the components of original's GameObject onto a new GameObject, point the copies'
        /// fields at each other's copies, run each copy's Awake and return original's copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            GameObject source = original.gameObject;
            GameObject copy = new GameObject(source.name);
            Dictionary<Component, Component> copies = new Dictionary<Component, Component> { [source.transform] = copy.transform };
            foreach (Component component in source.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
            }

            foreach (Component clone in copy.components)
                for (System.Type type = clone.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        if (field.GetValue(clone) is Component target && copies.TryGetValue(target, out Component targetCopy))
                            field.SetValue(clone, targetCopy);

            foreach (Component clone in copy.components)
                clone.GetType().GetMethod("Awake", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(clone, null);

            return (T)copies[original];
        }

        /// <summary>
        /// There are no scenes to unload.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public string name;
        public Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Add a component. Like a prefab's parts, it does not wake.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Transform : Component
    {
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Run the routine through: WaitForSeconds waits, anything else goes on at once.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is WaitForSeconds wait)
                    Thread.Sleep(System.TimeSpan.FromSeconds(wait.seconds));
        }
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
    /// A download, finished when it is made.
    /// </summary>
    public class WWW
    {
        private readonly byte[] bytes;
        public readonly string error;

        public WWW(string url)
        {
            bytes = HttpFetch.Get(url, out error);
        }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public string data { get { return text; } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.Decode(bytes);
        }
    }

    public enum TextureFormat
    {
        DXT1,
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Take the size of a PNG or JPEG image.
        /// </summary>
        internal void Decode(byte[] image)
        {
            ImageResult result = ImageResult.FromMemory(image);
            width = result.Width;
            height = result.Height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector2
    {
        public static Vector2 zero { get { return new Vector2(); } }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// Host: hold an asset that the editor would keep, such as a prefab.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        /// <summary>
        /// Text and images come from the Resources folder beside the program, other assets from
        /// what the host registered. Null where nothing is there.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset) && typeof(T) != typeof(Sprite))
                return assets.GetValueOrDefault(path) as T;

            string folder = Path.Combine(System.AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
                return null;

            if (typeof(T) == typeof(TextAsset))
                return new TextAsset { text = File.ReadAllText(file) } as T;

            Texture2D texture = new Texture2D(0, 0, TextureFormat.DXT1, false);
            texture.Decode(File.ReadAllBytes(file));
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero) as T;
        }
    }

    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer,
    }

    public static class Application
    {
        /// <summary>
        /// Host: set as the player settings would.
        /// </summary>
        public static string bundleIdentifier;
        public static RuntimePlatform platform = RuntimePlatform.Android;

        /// <summary>
        /// There is no browser: the URL is written out.
        /// </summary>
        public static void OpenURL(string url)
        {
            System.Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the program started.
        /// </summary>
        public static float time { get { return (float)(System.DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds; } }
    }

    /// <summary>
    /// Kept in a file beside the program, which the next start reads back.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly string file = Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.json");
        private static readonly Dictionary<string, string> values = File.Exists(file)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            return values.GetValueOrDefault(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }

        /// <summary>
        /// Host: forget every key, as for a new player.
        /// </summary>
        public static void DeleteAll()
        {
            values.Clear();
            File.Delete(file);
        }
    }

    /// <summary>
    /// Public fields and [SerializeField] private fields, never properties.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        private class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(System.Type objectType)
            {
                return objectType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    .ToList<MemberInfo>();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SerializeField : System.Attribute
    {
    }
}
