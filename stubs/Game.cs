// Stand-in for the game's classes that FrostChat calls: the chat, the console, text input, the
// HUD and the log. What the player would see is printed to standard output, a line a call (the
// Num0 list keeps its own line breaks).
using UnityEngine;
using UnityEngine.UI;

public class Terminal : MonoBehaviour
{
    public InputField m_input = new InputField();

    public void TryRunCommand(string text)
    {
        System.Console.WriteLine("chat: " + text);
    }
}

public class Chat : Terminal
{
    public static Chat instance;
}

public class Console : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible()
    {
        return Visible;
    }
}

public class TextInput : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible()
    {
        return Visible;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft
    }

    public static MessageHud instance;

    public void ShowMessage(MessageType type, string text)
    {
        System.Console.WriteLine("hud: " + text);
    }
}

public static class ZLog
{
    public static void Log(object o)
    {
        System.Console.WriteLine("log: " + o);
    }
}
