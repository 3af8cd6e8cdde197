// Stand-in for the Unity engine: UnityEngine.Object (null after Destroy, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId = 1;

        /// <summary>
        /// The id is used only by GetHashCode here, while Unity makes it public through
        /// GetInstanceID.
        /// </summary>
        private readonly int _instanceId = _nextInstanceId++;

        private string _name = string.Empty;

        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override bool Equals(object other)
        {
            Object obj = other as Object;
            if (other != null && (object)obj == null)
                return false;
            return this == obj;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static bool operator ==(Object x, Object y)
        {
            // Only a comparison with null sees a destroyed object as null; two objects compare by reference.
            if ((object)x == null)
                return (object)y == null || y.destroyed;
            if ((object)y == null)
                return x.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = (T)Clone(original, parent, false);
            GameObject go = GameObjectOf(clone);
            if (go != null)
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            return clone;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0.0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
                return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
                return;
            obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = GameObjectOf(target);
            if (go == null)
                return;
            SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            return all.Length > 0 ? (T)all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        private static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject root in SceneManager.AllRootObjects())
            {
                foreach (GameObject go in root.SelfAndDescendants())
                {
                    if (!go.activeInHierarchy)
                        continue;
                    if (type.IsInstanceOfType(go))
                        found.Add(go);
                    foreach (Component c in go.components)
                    {
                        if (type.IsInstanceOfType(c))
                            found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>Marks this object destroyed; GameObject and Component also run their messages.</summary>
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        internal static GameObject GameObjectOf(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
                return go;
            Component component = obj as Component;
            return component != null ? component.gameObject : null;
        }

        private static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject go = GameObjectOf(original);
            if (go == null)
            {
                // MemberwiseClone makes a shallow copy, so reference fields are shared with the
                // original, and the readonly _instanceId is copied too, so the clone hashes like
                // the original. Unity copies the serialized data and gives a clone its own
                // instance id.
                Object copy = (Object)original.MemberwiseClone();
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = go.CloneTree(map);
            clone.name = go.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopySerializedFields(pair.Key, pair.Value, map);
            }

            clone.transform.SetParent(parent, worldPositionStays);
            if (clone.activeInHierarchy)
                clone.NotifyActivation(true);
            return map[original];
        }

        private static readonly object Skip = new object();

        private static readonly HashSet<Type> CoreTypes = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour)
        };

        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            Behaviour behaviour = from as Behaviour;
            if (behaviour != null)
                ((Behaviour)to).enabledSelf = behaviour.enabledSelf;

            // Stand-in engine components keep their whole state; game classes only serialized fields.
            for (Type t = from.GetType(); t != null && !CoreTypes.Contains(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        continue;
                    object value = CopyValue(f.GetValue(from), map);
                    if (value != Skip)
                        f.SetValue(to, value);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }

            Type type = value.GetType();
            if (type.IsValueType || value is string)
                return value;
            if (value is Delegate)
                return Skip;

            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i)
                {
                    object itemCopy = CopyValue(array.GetValue(i), map);
                    copy.SetValue(itemCopy == Skip ? null : itemCopy, i);
                }
                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object itemCopy = CopyValue(item, map);
                    if (itemCopy != Skip)
                        copy.Add(itemCopy);
                }
                return copy;
            }

            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(type, true);
                CopySerializedFields(value, copy, map);
                return copy;
            }

            return Skip;
        }
    }
}
