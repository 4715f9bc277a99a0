// Stand-in for the parts of Unity's UnityEngine that TameCraft and the Valheim stand-in call: objects,
// GameObjects and components with Unity's Awake/Start/OnDestroy calls, positions and Mathf.
// A plain stand-in: no scene, frames, rendering or physics; the host drives the game by calling its methods.
// An inactive GameObject is a prefab template: it gets no Awake, and Instantiate makes a live copy of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        private static int s_nextInstanceId;
        private readonly int _instanceId = ++s_nextInstanceId;

        public virtual string name { get; set; } = string.Empty;

        public int GetInstanceID() => _instanceId;

        /// <summary>
        /// Copies the original's components with their public (serialized) field values onto a new GameObject
        /// named "&lt;original&gt;(Clone)", then calls each component's Awake, then each one's Start.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (Component source in original.Components)
            {
                var copy = (Component)Activator.CreateInstance(source.GetType())!;
                foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    field.SetValue(copy, field.GetValue(source));
                }
                clone.Attach(copy);
            }
            clone.Call("Awake");
            clone.Call("Start");
            return clone;
        }

        /// <summary>Calls each component's OnDestroy and takes the GameObject out of the live ones.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject && GameObject.s_live.Remove(gameObject))
            {
                gameObject.Call("OnDestroy");
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Component
        {
            return GameObject.s_live.Where(go => go.activeSelf).SelectMany(go => go.Components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new();
        private readonly List<Component> _components = new();

        public GameObject(string name)
        {
            this.name = name;
            s_live.Add(this);
        }

        public Transform transform { get; } = new Transform();
        public bool activeSelf { get; private set; } = true;
        internal IReadOnlyList<Component> Components => _components;

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Adds a component; on an active GameObject its Awake and Start run.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            if (activeSelf)
            {
                Call(component, "Awake");
                Call(component, "Start");
            }
            return component;
        }

        public T? GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

        internal void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        internal void Call(string method)
        {
            foreach (Component component in _components.ToList())
            {
                Call(component, method);
            }
        }

        // Unity calls the message method declared on the component's class or, failing that, on its base classes.
        private static void Call(Component component, string method)
        {
            for (Type? type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo? message = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (message != null)
                {
                    message.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }
}
