// Stand-in for Unity's UnityEngine.GameObject: components, activity, tags, layers, hierarchy cloning.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;
        internal Scene m_scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_scene = Engine.ActiveSceneForNew;
            Transform t = rect ? new RectTransform() : new Transform();
            t.Attach(this);
            m_components.Add(t);
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted as a layer in this stub, unlike Unity, which logs an error for
        /// values outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy { get { return m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Scene scene { get { return m_scene; } }
        public bool CompareTag(string t) { return tag == t; }

        internal void SetScene(Scene s)
        {
            m_scene = s;
            foreach (Transform child in transform.m_children) child.gameObject.SetScene(s);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) Engine.ActivationChanged(this, isActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.CopyFrom(transform);
                transform.HandOverPlace(rt);
                rt.Attach(this);
                m_components[0] = rt;
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.name = name;
            c.Attach(this);
            m_components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal void RemoveComponent(Component c) { m_components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type) { return m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }
        private void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(GetComponents(type));
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.CollectInChildren(type, includeInactive, result);
        }
        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
        public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents(type));
            return result.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        /// <summary>
        /// The options argument is ignored here, so nothing is reported when no behaviour has the
        /// method, unlike Unity, which logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) Engine.CallMessage(mb, methodName, value);
        }
        /// <summary>
        /// Options are ignored in this stub as well, whereas Unity logs an error under
        /// RequireReceiver when nothing receives the message.
        /// </summary>
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(false)) Engine.CallMessage(mb, methodName, value);
        }

        public static GameObject Find(string name)
        {
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && (g.name == name || g.transform.GetPath().EndsWith("/" + name.TrimStart('/'))));
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined just finds nothing in this stub (null here, an empty array
        /// below), unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }
        /// <summary>
        /// Every primitive gets a BoxCollider and no mesh is assigned, unlike Unity, which chooses
        /// the collider by shape (a SphereCollider for a sphere, for instance) and fills in the
        /// mesh.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        // As in Unity, the whole hierarchy is disabled (OnDisable) before any of it is destroyed (OnDestroy).
        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (activeInHierarchy) DisableForDestroy();
            DestroyTree();
        }

        private void DisableForDestroy()
        {
            foreach (Transform child in transform.m_children.ToArray()) if (child.gameObject.m_activeSelf) child.gameObject.DisableForDestroy();
            foreach (Component c in m_components.ToArray().Reverse()) Engine.ComponentDestroyed(c, true, false);
        }

        private void DestroyTree()
        {
            if (m_destroyed) return;
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in m_components.ToArray().Reverse()) Engine.ComponentDestroyed(c, false);
            m_destroyed = true;
            foreach (Component c in m_components) c.m_destroyed = true;
            transform.SetParent(null);
            Engine.Unregister(this);
        }

        // Instantiate: copies the tree and its components, pointing references inside the tree at the copies.
        internal static GameObject CloneTree(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyObjects(original, parent, map, true);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Value is Component c && !(c is Transform)) Engine.RemapReferences(c, map);
            Engine.AwakeTree(clone);
            return clone;
        }

        private static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<Object, Object> map, bool root)
        {
            var go = new GameObject(root ? original.name + "(Clone)" : original.name, original.transform is RectTransform);
            go.m_activeSelf = original.m_activeSelf;
            go.tag = original.tag;
            go.layer = original.layer;
            go.transform.CopyFrom(original.transform);
            go.transform.SetParent(parent, false);
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (Component c in original.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = Engine.CloneComponent(c);
                copy.Attach(go);
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in original.transform.m_children)
                CopyObjects(child.gameObject, go.transform, map, false);
            return go;
        }
    }
}
