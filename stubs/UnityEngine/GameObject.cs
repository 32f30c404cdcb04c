// Stand-in for Unity's UnityEngine.GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentsList = new List<Component>();
        internal bool IsAsset;
        internal string SceneName;
        bool _activeSelf = true;
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            IsAsset = isAsset;
            SceneName = Host.ActiveSceneName;
            _transform = new Transform();
            _transform.Attach(this);
            ComponentsList.Add(_transform);
            Host.Track(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string can be assigned here; Unity throws a UnityException when the tag is not
        /// defined in the Tag Manager.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool IsLive { get { return !IsDestroyed && !IsAsset && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            Host.Refresh(this);
        }

        internal void CopyStateFrom(GameObject source)
        {
            _activeSelf = source._activeSelf;
            tag = source.tag;
            layer = source.layer;
            isStatic = source.isStatic;
        }

        public bool CompareTag(string value) { return tag == value; }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.RequiredType) == null)
                    AddComponent(r.RequiredType);
            Component c = AttachCopy(componentType);
            Host.Refresh(this);
            return c;
        }

        internal Component AttachCopy(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            ComponentsList.Add(c);
            return c;
        }

        public T GetComponent<T>() { return _transform.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _transform.GetComponent(type); }
        public T[] GetComponents<T>() { return _transform.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _transform.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _transform.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _transform.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy)
                return;
            bool received = false;
            foreach (MonoBehaviour b in ComponentsList.OfType<MonoBehaviour>().ToList())
                received |= Host.SendMessage(b, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Host.LiveObjects())
            {
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (go.transform.parent == null && go.name == path.Substring(0, slash))
                    {
                        Transform t = go.transform.Find(path.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                            return t.gameObject;
                    }
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined gives null here, unlike Unity, which throws a
            // UnityException.
            return Host.LiveObjects().FirstOrDefault(go => go.tag == tag);
        }
    }
}
