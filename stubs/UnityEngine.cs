// Stand-in for UnityEngine, the game's engine: objects, components and the few engine values that
// the plug-in reads. Only the members that the plug-in and the host example call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; } = "";

        /// <summary>Runs OnDestroy of the component, or of every component of the GameObject.</summary>
        public static void Destroy(Object obj)
        {
            var components = obj is GameObject gameObject ? gameObject.Components.ToList() : new List<Component> { (Component)obj };
            foreach (var component in components)
            {
                component.gameObject.Components.Remove(component);
                SendMessage(component, "OnDestroy");
            }
        }

        /// <summary>Calls a private message method such as Awake or OnDestroy, as the engine does.</summary>
        internal static void SendMessage(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();

        public GameObject(string name = "")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            SendMessage(component, "Awake");
            return component;
        }

        public T? GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();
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

        public T? GetComponentInParent<T>() where T : class
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var component = current.gameObject.GetComponent<T>();
                if (component != null) return component;
            }

            return null;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }
        public Transform? parent { get; set; }
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogDensity { get; set; }
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Real seconds since start.</summary>
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        /// <summary>Shows the text; with no one typing, it comes back as shown.</summary>
        public static string TextArea(string text, params GUILayoutOption[] options) => text;

        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption();
    }
}
