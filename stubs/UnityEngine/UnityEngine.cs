// Plain stand-in for the Unity engine, uGUI and TextMesh Pro: not the engine, only the members the
// project calls, and Engine, the frame loop that the host (example/) and the tests drive.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public Object(){}

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Engine.Copy(original, parent, map);
            copy.name = original.name + "(Clone)";
            // References inside the copy point into the copy.
            foreach(Object o in map.Values){
                for(Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if(f.GetValue(o) is Object v && map.TryGetValue(v, out Object w)) f.SetValue(o, w);
            }
            return copy;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(GameObject obj){
            Engine.destroys.Add(obj);
        }
    }

    public class GameObject : Object
    {
        public List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name){
            this.name = name;
            // Every object gets a RectTransform here, including ones made with new GameObject,
            // where Unity gives a plain Transform. So GetComponent<RectTransform>() always
            // succeeds in this stub.
            transform = AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }
        /// <summary>
        /// Only the flag changes: unlike Unity, no OnEnable or OnDisable is called.
        /// </summary>
        public void SetActive(bool value){ activeSelf = value; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public T GetComponent<T>(){
            foreach(Component c in components) if(c is T t) return t;
            return default;
        }
        public T AddComponent<T>() where T : Component, new(){
            T c = new T(){ gameObject = this, name = name };
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>(){ return gameObject.GetComponent<T>(); }
        internal Component Clone(){ return (Component)MemberwiseClone(); }
    }

    public class Transform : Component
    {
        public Transform parent;
        public List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public int childCount => children.Count;
        public Transform GetChild(int index){ return children[index]; }
        public void SetParent(Transform p){
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
        public void SetAsFirstSibling(){
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// Always at 0,0 with the size of sizeDelta; in Unity, rect also depends on the pivot and
        /// anchors.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component {}

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public void Invoke(string methodName, float time){
            Engine.invokes.Add((this, methodName, Engine.time + time));
        }
        public static void print(object message){ Debug.Log(message); }
    }

    public class Animator : Behaviour
    {
        public Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// The values are only stored: no animation runs, unlike Unity's Animator.
        /// </summary>
        public void SetBool(string name, bool value){ values[name] = value; }
        public void SetTrigger(string name){ values[name] = true; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y){ this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height){ this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1){ this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public override string ToString(){ return $"RGB({r:0.##}, {g:0.##}, {b:0.##})"; }
    }

    public static class Debug
    {
        public static void Log(object message){ Console.Error.WriteLine(message); }
    }

    public static class PlayerPrefs
    {
        // In memory: kept for the life of the process.
        static Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static string GetString(string key, string defaultValue = ""){ return prefs.TryGetValue(key, out object v) ? (string)v : defaultValue; }
        public static void SetString(string key, string value){ prefs[key] = value; }
        public static int GetInt(string key, int defaultValue = 0){ return prefs.TryGetValue(key, out object v) ? (int)v : defaultValue; }
        public static void SetInt(string key, int value){ prefs[key] = value; }
    }

    /// <summary>
    /// The frame loop that Unity would run: the host sets the scene builders, loads a scene and calls
    /// Frame again and again.
    /// </summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        public static Action[] scenes;
        public static float time;
        internal static int? pendingScene;
        internal static List<GameObject> destroys = new List<GameObject>();
        internal static List<(MonoBehaviour, string, float)> invokes = new List<(MonoBehaviour, string, float)>();

        public static void Frame(float deltaTime){
            time += deltaTime;
            foreach(MonoBehaviour b in Active())
                if(!b.started){ b.started = true; Call(b, "Start"); }
            foreach(MonoBehaviour b in Active())
                if(b.started) Call(b, "Update");
            foreach(var inv in invokes.ToArray())
                if(inv.Item3 <= time){ invokes.Remove(inv); Call(inv.Item1, inv.Item2); }
            foreach(GameObject go in destroys){
                go.transform.SetParent(null);
                Drop(go);
            }
            destroys.Clear();
            if(pendingScene is int index){
                pendingScene = null;
                objects.Clear();
                invokes.Clear();
                scenes[index]();
            }
        }

        static List<MonoBehaviour> Active(){
            var list = new List<MonoBehaviour>();
            foreach(GameObject go in objects.ToArray())
                if(go.activeInHierarchy)
                    foreach(Component c in go.components) if(c is MonoBehaviour b) list.Add(b);
            return list;
        }

        // Like Unity, an exception in a script is logged and the frame goes on.
        static void Call(MonoBehaviour b, string method){
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try{ m?.Invoke(b, null); }catch(TargetInvocationException e){ Debug.Log(e.InnerException); }
        }

        static void Drop(GameObject go){
            objects.Remove(go);
            foreach(Transform child in go.transform.children) Drop(child.gameObject);
        }

        internal static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map){
            var copy = new GameObject(original.name){ activeSelf = original.activeSelf };
            copy.components.Clear();
            foreach(Component c in original.components){
                Component k = c.Clone();
                k.gameObject = copy;
                if(k is Transform t){
                    copy.transform = t;
                    t.parent = null;
                    t.children = new List<Transform>();
                }
                copy.components.Add(k);
                map[c] = k;
            }
            map[original] = copy;
            copy.transform.SetParent(parent);
            foreach(Transform child in original.transform.children) Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Takes effect at the end of the frame.
        public static void LoadScene(int sceneBuildIndex){ Engine.pendingScene = sceneBuildIndex; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { public Color color = Color.white; }
    /// <summary>
    /// No onClick event, unlike Unity's Button.
    /// </summary>
    public class Button : Behaviour { public bool interactable = true; }
    public class Toggle : Behaviour { public bool isOn; }
    /// <summary>
    /// Holds the fit mode only and never resizes anything, unlike Unity, where the fitter sets the
    /// size to the preferred size.
    /// </summary>
    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit;
    }
}

namespace TMPro
{
    using UnityEngine;
    public class TMP_InputField : Behaviour { public string text = ""; }
    public class TextMeshProUGUI : Behaviour { public string text = ""; }
    public abstract class TMP_InputValidator
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
