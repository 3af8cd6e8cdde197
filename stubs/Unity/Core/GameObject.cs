// Stand-in for the Unity engine: GameObject (components, activation, hierarchy through its Transform).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        private Transform _transform;

        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        private GameObject(string name, bool register)
        {
            this.name = name;
            _transform = new Transform();
            _transform.gameObject = this;
            components.Add(_transform);
            if (register)
                SceneManager.AddRoot(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !_activeSelf)
                    return false;
                Transform parent = _transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf || destroyed)
                return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            if (before != activeInHierarchy)
                NotifyActivation(!before);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return _transform;
            }

            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.required) == null)
                    AddComponent(require.required);
            }

            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                EngineLoop.Register(behaviour);
                if (activeInHierarchy)
                    behaviour.Activate();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// This is internal here, while Unity's GameObject.GetComponents is public. It includes
        /// components on an inactive object because CollectComponents is passed true for
        /// includeInactive.
        /// </summary>
        internal T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectComponents(result, false, true);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectComponents(result, true, includeInactive);
            return result.ToArray();
        }

        /// <summary>
        /// This is internal here, while Unity's GameObject.GetComponentInParent is public.
        /// </summary>
        internal T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in _transform.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants())
                    yield return go;
            }
        }

        private void CollectComponents<T>(List<T> result, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                    result.Add((T)(object)c);
            }
            if (!children)
                return;
            foreach (Transform child in _transform.children)
                child.gameObject.CollectComponents(result, true, includeInactive);
        }

        private void ReplaceTransform(Transform replacement)
        {
            Transform old = _transform;
            replacement.gameObject = this;
            replacement.CopyFrom(old);
            components[components.IndexOf(old)] = replacement;
            _transform = replacement;
            old.destroyed = true;
        }

        /// <summary>Runs Awake/OnEnable (or OnDisable) down the hierarchy after activeInHierarchy changed.</summary>
        internal void NotifyActivation(bool active)
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour == null || behaviour.destroyed || behaviour.gameObject != this)
                    continue;
                if (active)
                    behaviour.Activate();
                else
                    behaviour.Deactivate();
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    child.gameObject.NotifyActivation(active);
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(name, true);
            clone._activeSelf = _activeSelf;
            clone.layer = layer;
            map[this] = clone;
            if (_transform is RectTransform)
                clone.ReplaceTransform(new RectTransform());
            clone._transform.CopyFrom(_transform);
            map[_transform] = clone._transform;
            foreach (Component c in components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                MonoBehaviour behaviour = copy as MonoBehaviour;
                if (behaviour != null)
                    EngineLoop.Register(behaviour);
                map[c] = copy;
            }
            foreach (Transform child in _transform.children)
            {
                GameObject childClone = child.gameObject.CloneTree(map);
                childClone.transform.SetParentSilently(clone._transform);
            }
            return clone;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            if (activeInHierarchy)
                NotifyActivation(false);
            foreach (GameObject go in SelfAndDescendants())
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour behaviour = c as MonoBehaviour;
                    if (behaviour != null)
                        behaviour.SendDestroy();
                }
            }
            foreach (GameObject go in new List<GameObject>(SelfAndDescendants()))
            {
                foreach (Component c in go.components)
                    c.destroyed = true;
                go.destroyed = true;
            }
            _transform.DetachForDestroy();
        }
    }
}
