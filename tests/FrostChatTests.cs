/*
 * Runs the plugin end to end through Program.Start and Program.Frame inside a temporary working
 * directory, so each test has its own BepInEx/config file, and captures what the game classes
 * print by pointing the console at a StringWriter. Each test writes a config, with semicolons for
 * line breaks, loads the plugin, then feeds frames whose words are the keys down and any input
 * held open, and checks the chat, hud and log lines. Game time rises by one second a frame through
 * a shared counter. Because the working directory and console are process-wide, parallel runs are
 * switched off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using FrostChat;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the plugin through the start in example/, in a fresh game folder, and reads what the
    /// stand-ins print.
    /// </summary>
    public class FrostChatTests : IDisposable
    {
        /// <summary>
        /// The working directory and console writer in force before the test, restored in Dispose.
        /// </summary>
        private readonly string _home = Environment.CurrentDirectory;
        private readonly TextWriter _stdout = System.Console.Out;
        private readonly StringWriter _out = new StringWriter();
        private FrostChatPlugin _plugin;
        /// <summary>
        /// Game time for the next frame; it starts at 0 and is not reset when a test calls Start
        /// again.
        /// </summary>
        private float _time;

        public FrostChatTests()
        {
            // A new empty folder becomes the game folder where the plugin's config path is
            // resolved.
            Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
            System.Console.SetOut(_out);
        }

        public void Dispose()
        {
            System.Console.SetOut(_stdout);
            string game = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _home;
            // The working directory is moved back out of the temp folder before that folder and
            // all the plugin wrote are deleted.
            Directory.Delete(game, true);
        }

        private const string ConfigPath = "BepInEx/config/SYVALIX.FrostChat.cfg";

        // Writes the config as a user would, then loads the plugin.
        private void Start(string config = "")
        {
            Directory.CreateDirectory("BepInEx/config");
            // "[Phrases];Num1 = hi" becomes a header line and one key line; the default empty text
            // leaves every key at its default.
            File.WriteAllText(ConfigPath, config.Replace(";", "\n"));
            _plugin = Program.Start();
        }

        // One frame a line, a second of game time apart; returns what they printed.
        private string Frames(params string[] lines)
        {
            // Output already captured is skipped, so only what these frames print is returned.
            int from = _out.GetStringBuilder().Length;
            foreach (string line in lines)
                Program.Frame(_plugin, line, _time++);
            return _out.ToString().Substring(from);
        }

        private static int Count(string text, string part)
        {
            // Splitting gives one piece more than there are matches: "a x b x" split on "x" gives
            // three pieces, a count of 2.
            return text.Split(part).Length - 1;
        }

        [Fact]
        public void LoadWritesEveryKeyAndLogsTheVersion()
        {
            // Only Num1 is set, so the rest of the file checks that loading writes every other key
            // with its default, including empty phrases such as Num9.
            Start("[Phrases];Num1 = hi");
            string cfg = File.ReadAllText(ConfigPath);
            foreach (string key in new[] { "[General]", "Enabled = True", "Channel = s", "[Phrases]", "Num1 = hi",
                "Num9 = ", "[AntiSpam]", "MaxInRow = 5", "WindowSeconds = 90", "BlockMinutes = 30", "BlockPhrase = " })
                Assert.Contains(key, cfg);
            Assert.Contains("log: [FrostChat] 0.1.6 загружен", _out.ToString());
        }

        [Fact]
        public void SendPutsTheChannelInFrontUnlessThePhraseIsACommand()
        {
            // Num2's phrase starts with a slash, so it goes out without the channel and without
            // the slash.
            Start("[Phrases];Num1 = hello;Num2 = /w Bob hi");
            Assert.Contains("chat: s hello\n", Frames("Keypad1"));
            Assert.Contains("chat: w Bob hi\n", Frames("Keypad2"));
        }

        [Fact]
        public void ListShowsTheSetPhrasesOrTheHint()
        {
            Start();
            Assert.Contains("фраз нет", Frames("Keypad0"));
            Start("[Phrases];Num1 = a;Num3 = c");
            string list = Frames("Keypad0");
            Assert.Contains("hud: FrostChat (Num+)\nNum1: a\nNum3: c\n", list);
            Assert.DoesNotContain("Num2", list);
            Assert.DoesNotContain("фраз нет", list);
        }

        [Fact]
        public void AntiSpamBlocksThePressThatReachesMaxInRow()
        {
            // With MaxInRow 3 the first two presses send hi, the third sends the block phrase
            // instead, and the keys then stay silent for the default 30 minutes.
            Start("[Phrases];Num1 = hi;[AntiSpam];MaxInRow = 3;BlockPhrase = stop");
            string output = Frames("Keypad1", "Keypad1", "Keypad1");
            Assert.Equal(2, Count(output, "chat: s hi\n"));
            Assert.Contains("chat: s stop\n", output);
            Assert.Contains("hud: FrostChat: антиспам — бинды заблокированы на 30 мин", output);
            Assert.DoesNotContain("chat:", Frames("Keypad1"));
        }

        [Fact]
        public void GuardKeepsTheKeysQuietWhileTypingOrDisabled()
        {
            Start("[Phrases];Num1 = hi");
            // Each frame holds a different input open, and none of them may print anything.
            Assert.Equal("", Frames("Keypad1 console", "Keypad0 textinput", "Keypad1 chatinput"));
            Start("[General];Enabled = false;[Phrases];Num1 = hi");
            Assert.Equal("", Frames("Keypad1", "Keypad0"));
        }

        [Fact]
        public void OnlyTheLowestSetKeySends()
        {
            Start("[Phrases];Num2 = two;Num3 = three");
            // Num1 has no phrase, so its key prints nothing.
            Assert.Equal("", Frames("Keypad1"));
            Assert.Contains("chat: s two\n", Frames("Keypad3 Keypad2"));
            // Keypad0 is down too, yet only the phrase is sent and no list reaches the HUD.
            string output = Frames("Keypad0 Keypad3");
            Assert.Contains("chat: s three\n", output);
            Assert.DoesNotContain("hud:", output);
        }

        [Fact]
        public void NoBlockWithAntiSpamOff()
        {
            // MaxInRow 1 would block on the first press if anti-spam were on.
            Start("[Phrases];Num1 = hi;[AntiSpam];Enabled = false;MaxInRow = 1");
            Assert.Equal(3, Count(Frames("Keypad1", "Keypad1", "Keypad1"), "chat: s hi\n"));
        }

        [Fact]
        public void StreakOlderThanTheWindowStartsAgain()
        {
            Start("[Phrases];Num1 = hi;[AntiSpam];MaxInRow = 2;WindowSeconds = 1");
            Frames("Keypad1");
            // Waits longer than WindowSeconds in real time, so the next press starts a new series.
            System.Threading.Thread.Sleep(1100);
            Assert.Contains("серия 1/2", Frames("Keypad1"));
        }

        [Fact]
        public void KeysWorkAfterTheBlockAndCountFromZero()
        {
            // BlockMinutes 0 makes a block that ends at once, so the next press sends and counts
            // as the first of a new series.
            Start("[Phrases];Num1 = hi;[AntiSpam];MaxInRow = 2;BlockMinutes = 0");
            Assert.Contains("заблокированы на 0 мин", Frames("Keypad1", "Keypad1"));
            string output = Frames("Keypad1");
            Assert.Contains("серия 1/2", output);
            Assert.Contains("chat: s hi\n", output);
        }

        [Fact]
        public void BlockReminderShowsAtMostEveryThreeSeconds()
        {
            Start("[Phrases];Num1 = hi;[AntiSpam];MaxInRow = 1");
            Frames("Keypad1");
            // The blocking press ran at second 0, so these four frames run at seconds 1 to 4, and
            // two reminders fit, as at seconds 1 and 4.
            Assert.Equal(2, Count(Frames("Keypad1", "Keypad2", "Keypad1", "Keypad1"), "заблокированы ещё"));
        }

        [Fact]
        public void ListShowsTheBlockWhileItLasts()
        {
            Start("[Phrases];Num1 = hi;[AntiSpam];MaxInRow = 1");
            // Before any press the list has no anti-spam line; with MaxInRow 1 the first press
            // blocks.
            Assert.DoesNotContain("антиспам:", Frames("Keypad0"));
            Frames("Keypad1");
            Assert.Contains("антиспам: бинды заблокированы до", Frames("Keypad0"));
        }
    }
}
