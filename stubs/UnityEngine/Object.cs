// Stand-in for the Unity engine, written for this project: objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void Destroy(Object obj, float t = 0f)
        {
            // The cast means a component passed here throws InvalidCastException, while Unity
            // destroys just that component.
            var gameObject = (GameObject)obj;
            Frames.Later(gameObject, t, gameObject.Remove);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
        {
            int count = Frames.Objects.Count;
            // Components are shallow memberwise copies, so a field pointing at another object of
            // the original still points there. Unity remaps such references inside the copied
            // hierarchy.
            var clone = original.gameObject.Clone(null);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var created in Frames.Objects.Skip(count).ToArray())
            {
                created.Wake();
            }
            return (T)clone._components[original.gameObject._components.IndexOf(original)];
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Frames.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o._components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> _components = new();
        internal bool _destroyed;
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Frames.Objects.Add(this);
        }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SendMessage(string methodName, object value = null)
        {
            // A name that no behaviour defines is skipped silently, whereas Unity by default logs
            // an error when a message has no receiver.
            foreach (var behaviour in _components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour.enabled && !_destroyed)
                {
                    behaviour.Call(methodName, value);
                }
            }
        }

        internal void Wake()
        {
            // Awake runs here whether or not the object is active, while Unity defers Awake on an
            // inactive object until it is activated.
            foreach (var behaviour in _components.OfType<MonoBehaviour>().ToArray())
            {
                behaviour.Call("Awake");
            }
        }

        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name) { tag = tag, layer = layer, _active = _active };
            clone.transform.parent = parent;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            clone.transform.rotation = transform.rotation;
            foreach (var component in _components.Where(c => c != transform))
            {
                var copy = component.Copy();
                copy.gameObject = clone;
                clone._components.Add(copy);
            }
            foreach (var child in transform._children.ToArray())
            {
                child.gameObject.Clone(clone.transform);
            }
            return clone;
        }

        internal void Remove()
        {
            _destroyed = true;
            transform.parent?._children.Remove(transform);
            foreach (var child in transform._children.ToArray())
            {
                child.gameObject.Remove();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObject.TryGetComponent(out component);
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            foreach (var child in transform._children)
            {
                if (found == null && child.gameObject.activeSelf)
                {
                    found = child.GetComponentInChildren<T>();
                }
            }
            return found;
        }

        internal Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new();
        internal bool _started;

        /// <summary>
        /// This returns nothing, and the routine keeps running while its object is inactive,
        /// stopping only on destruction. Unity returns a Coroutine and stops coroutines when the
        /// object is deactivated.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                // A bare yield resumes on the next frame.
                float delay = routine.Current is WaitForSeconds wait ? wait.Seconds : Time.deltaTime / 2;
                Frames.Later(gameObject, delay, () => StartCoroutine(routine));
            }
        }

        public void Invoke(string methodName, float time)
        {
            Frames.Later(gameObject, time, () => Call(methodName));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Frames.Later(gameObject, time, () =>
            {
                Call(methodName);
                InvokeRepeating(methodName, repeatRate, repeatRate);
            });
        }

        // Finds the message by name whatever its access, on the class or its bases.
        internal void Call(string methodName, object value = null)
        {
            int arguments = value == null ? 0 : 1;
            var key = (GetType(), methodName, arguments);
            if (!_methods.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments);
                }
                _methods[key] = method;
            }
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, value == null ? null : new[] { value }, null);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation;

        public Vector3 position
        {
            // Parent rotation and scale are ignored here, while Unity's world position applies
            // both.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                var world = position;
                _parent?._children.Remove(this);
                _parent = value;
                _parent?._children.Add(this);
                position = world;
            }
        }

        public Vector3 right => new(MathF.Cos(rotation.eulerAngles.z * MathF.PI / 180), MathF.Sin(rotation.eulerAngles.z * MathF.PI / 180), 0);

        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            rotation.eulerAngles += new Vector3(xAngle, yAngle, zAngle);
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
