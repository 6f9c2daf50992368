// Stand-in for the Unity engine: keys, input, game time and the component model, as far as
// FrostChat and the start in example/ use them. The host sets the input and the time each frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Keypad0 = 270,
        Keypad1,
        Keypad2,
        Keypad3,
        Keypad4,
        Keypad5,
        Keypad6,
        Keypad7,
        Keypad8,
        Keypad9
    }

    public static class Input
    {
        /// <summary>
        /// The keys that went down in the current frame, set by the host.
        /// </summary>
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return KeysDown.Contains(key);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds of game time at the start of the frame, set by the host.
        /// </summary>
        public static float time { get; set; }
    }

    public class GameObject
    {
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; } = new GameObject();

        /// <summary>
        /// Calls the method of that name on this component, as the engine calls Awake and Update.
        /// </summary>
        public void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }
}

namespace UnityEngine.UI
{
    public class InputField : Component
    {
        public bool isFocused { get; set; }
    }
}
