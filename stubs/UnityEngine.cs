// Stand-in for the Unity engine: the members that Simple Depot and its host call, no renderer or scene.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        N = 110
    }

    public struct Vector3
    {
        public float x, y, z;

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3 { x = a.x - b.x, y = a.y - b.y, z = a.z - b.z };
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> m_keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => m_keysDown.Contains(key);
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class GameObject
    {
        private readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            m_components.Add(component);
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => m_components.Find(c => c is T) as T;
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        /// <summary>
        /// Checks only this GameObject; Unity also searches its parents.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component => gameObject.GetComponent<T>();

        public void SendMessage(string methodName) => Call(methodName);

        /// <summary>
        /// Runs OnDestroy at once and leaves the component attached; Unity removes it after the
        /// current frame.
        /// </summary>
        public static void Destroy(Component component) => component.Call("OnDestroy");

        internal void Call(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component
    {
    }

    public class Collider : Component
    {
        private void Awake() => Physics.m_colliders.Add(this);
    }

    public static class Physics
    {
        public static readonly List<Collider> m_colliders = new List<Collider>();

        /// <summary>
        /// Tests only each collider's position, not its shape as Unity does.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            m_colliders.FindAll(c => (c.transform.position - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
