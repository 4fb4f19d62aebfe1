/*
 * Stand-in for the Unity engine: only the object, component and GameObject members the plug-in and
 * the game's stand-in use. AddComponent calls the new component's Awake and Destroy calls the
 * object's OnDestroy, as the engine does; nothing is drawn.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public string name;

        internal static void Call(Object obj, string message)
        {
            obj.GetType().GetMethod(message, AnyInstance, null, System.Type.EmptyTypes, null)?.Invoke(obj, null);
        }

        public static void Destroy(Object obj)
        {
            Call(obj, "OnDestroy");
            if (obj is Component component && component.gameObject != null)
            {
                component.gameObject.components.Remove(component);
                component.gameObject = null;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
            {
                if (component is T found)
                    return found;
            }
            return null;
        }
    }
}
