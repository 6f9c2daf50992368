using System;
using System.Diagnostics;
using System.Linq;
using FrostChat;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the part of BepInEx, Unity and the game for FrostChatPlugin: one frame for each line
    /// of standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            FrostChatPlugin plugin = Start();
            var clock = Stopwatch.StartNew();
            string line;
            while ((line = System.Console.ReadLine()) != null)
                Frame(plugin, line, (float)clock.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Loads the plugin as BepInEx would, then puts the player in the world.
        /// </summary>
        public static FrostChatPlugin Start()
        {
            var plugin = new FrostChatPlugin();
            plugin.SendMessage("Awake");
            Chat.instance = new Chat();
            MessageHud.instance = new MessageHud();
            return plugin;
        }

        /// <summary>
        /// The words of the line are the keys that go down in this frame (Keypad0-Keypad9), and
        /// console, textinput or chatinput for the input held open.
        /// </summary>
        public static void Frame(FrostChatPlugin plugin, string line, float time)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Input.KeysDown.Clear();
            foreach (string word in words)
                if (word.StartsWith("Keypad") && Enum.TryParse(word, out KeyCode key))
                    Input.KeysDown.Add(key);
            Console.Visible = words.Contains("console");
            TextInput.Visible = words.Contains("textinput");
            Chat.instance.m_input.isFocused = words.Contains("chatinput");
            Time.time = time;
            plugin.SendMessage("Update");
        }
    }
}
