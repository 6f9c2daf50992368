using System;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace FrostChat
{
    /// <summary>
    /// FrostChat 0.1.6 — быстрые фразы чата (Num1-9 = фразы, Num0 = список фраз в HUD).
    /// АНТИСПАМ: несколько фраз подряд быстро (~N за M сек)
    /// блокирует дальнейшие фразы, а не сообщения в чат.
    /// Блок выводится в HUD текущего активного клиента (никаких боковых окон).
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    public class FrostChatPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "SYVALIX.FrostChat";
        public const string PluginName = "FrostChat";
        public const string PluginVersion = "0.1.6";

        // ===== Конфиг =====
        private ConfigEntry<bool> _enabled;
        private ConfigEntry<string> _channel;           // канал фраз Num1–9 без префикса
        private ConfigEntry<string>[] _phrases;          // Phrases.Num1 ... Num9

        // ===== АНТИСПАМ =====
        private ConfigEntry<bool> _asEnabled;
        private ConfigEntry<int> _asMax;                 // сколько фраз подряд до блокировки
        private ConfigEntry<int> _asWindow;              // секунд, окно серии
        private ConfigEntry<int> _asBlockMinutes;        // на сколько минут блокировать
        private ConfigEntry<string> _asBlockPhrase;      // фраза в чат при блокировке

        // Серия фраз: счётчик и время первой в серии
        private int _streak;
        /// <summary>
        /// MinValue means no streak and no block are active at startup.
        /// </summary>
        private DateTime _streakStart = DateTime.MinValue;

        // Блокировка: до этого момента (UTC) бинды игнорируются
        private DateTime _blockedUntil = DateTime.MinValue;
        private float _nextBlockHint; // HUD-напоминание раз в 3 с

        void Awake()
        {
            _enabled = Config.Bind("General", "Enabled", true, "Включён ли мод");
            _channel = Config.Bind("General", "Channel", "s",
                "Канал фраз без префикса: s = крик (весь мир), say = рядом, w = шёпот");

            // One entry per keypad key Num1 to Num9; PhraseFor relies on this length.
            _phrases = new ConfigEntry<string>[9];
            for (int i = 0; i < 9; i++)
                _phrases[i] = Config.Bind("Phrases", "Num" + (i + 1), "",
                    "Фраза Num" + (i + 1) + " (пусто = выкл). /s крик, /w шёпот, / команда");

            // Антиспам
            _asEnabled      = Config.Bind("AntiSpam", "Enabled", true, "Защита от спама (вкл/выкл)");
            _asMax          = Config.Bind("AntiSpam", "MaxInRow", 5, "Фраз подряд до блокировки");
            _asWindow       = Config.Bind("AntiSpam", "WindowSeconds", 90, "Окно серии, секунд");
            _asBlockMinutes = Config.Bind("AntiSpam", "BlockMinutes", 30, "Блокировка биндов, минут");
            _asBlockPhrase  = Config.Bind("AntiSpam", "BlockPhrase", "",
                "Фраза в чат при блокировке (пусто = нет)");

            ZLog.Log("[FrostChat] " + PluginVersion + " загружен");
        }

        void Update()
        {
            if (!_enabled.Value) return;
            Chat chat = Chat.instance;
            if (chat == null) return;

            // Num1-9 — фразы; Num0 (KeyCode.Keypad0 = 270) — список фраз.
            int pressed = -1;
            for (int i = 1; i <= 9; i++)
            {
                // Keypad1 through Keypad9 are consecutive KeyCode values. The lowest key pressed
                // this frame wins.
                if (Input.GetKeyDown(KeyCode.Keypad1 + (i - 1)))
                {
                    pressed = i;
                    break;
                }
            }
            // Read before the input checks so that both keys are sampled in the same frame. A
            // phrase key takes priority over the list key.
            bool listKey = Input.GetKeyDown(KeyCode.Keypad0);

            // Не реагировать, когда ввод занят — активна консоль или ты пишешь в поле
            // (иначе бинд стреляет, когда печатаешь команду в /s или читы в консоли).
            if (Console.IsVisible()) return;
            if (TextInput.IsVisible()) return;
            // Поле ввода чата активно и в фокусе — значит, сейчас пишут.
            var input = AccessTools.Field(typeof(Terminal), "m_input")?.GetValue(chat) as Component;
            object focused = input != null
                ? AccessTools.Property(input.GetType(), "isFocused")?.GetValue(input, null)
                : null;
            if (input != null && input.gameObject.activeSelf && focused is bool isFocused && isFocused) return;

            if (pressed > 0)
            {
                HandleBind(pressed);
            }
            else if (listKey)
            {
                ShowList();
            }
        }

        /// <summary>
        /// Index is 1-based to match the Num key number. Null or whitespace config values come back
        /// as an empty string.
        /// </summary>
        private string PhraseFor(int index)
        {
            return (_phrases[index - 1].Value ?? "").Trim();
        }

        private void HandleBind(int index)
        {
            // The block check runs before the empty-phrase check, so even an unbound key shows the
            // remaining time while blocked.
            if (_asEnabled.Value && DateTime.UtcNow < _blockedUntil)
            {
                var left = _blockedUntil - DateTime.UtcNow;
                // The HUD reminder is throttled to once every 3 s of game time. The block itself
                // is measured in UTC wall-clock time, so pausing the game does not shorten it.
                if (Time.time >= _nextBlockHint)
                {
                    if (MessageHud.instance != null)
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft,
                            "FrostChat: антиспам — бинды заблокированы ещё "
                            + (int)left.TotalMinutes + " мин " + left.Seconds + " с");
                    _nextBlockHint = Time.time + 3f;
                }
                return;
            }

            string phrase = PhraseFor(index);
            if (string.IsNullOrWhiteSpace(phrase)) return;

            // Антиспам: серия фраз
            if (_asEnabled.Value)
            {
                var now = DateTime.UtcNow;
                // The window is fixed from the first phrase of a streak, not sliding. With
                // WindowSeconds 90, a press 91 s after the streak began starts a new streak at 1,
                // however recent the previous press was.
                if (_streak > 0 && (now - _streakStart).TotalSeconds > _asWindow.Value)
                    _streak = 0; // окно вышло — серия кончилась
                if (_streak == 0)
                    _streakStart = now;
                _streak++;

                // The press that reaches MaxInRow is not sent. With MaxInRow 5, presses 1 to 4 go
                // to chat and the fifth triggers the block instead.
                if (_streak >= _asMax.Value)
                {
                    TriggerBlock();
                    return;
                }
                ZLog.Log($"[FrostChat] антиспам: серия {_streak}/{_asMax.Value}");
            }

            SendNow(phrase);
        }

        private void TriggerBlock()
        {
            _blockedUntil = DateTime.UtcNow.AddMinutes(_asBlockMinutes.Value);
            // Resetting the streak means that after the block expires, counting starts again from
            // zero.
            _streak = 0;
            ZLog.Log("[FrostChat] антиспам: бинды заблокированы до "
                + _blockedUntil.ToLocalTime().ToString("HH:mm"));

            // Фраза предупреждения в чат (если настроена)
            string warn = _asBlockPhrase.Value;
            // The warning phrase bypasses the streak count and follows the same slash rule as
            // normal phrases.
            if (!string.IsNullOrWhiteSpace(warn))
                SendNow(warn);

            // Сообщение в HUD текущего активного клиента (ты)
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft,
                    "FrostChat: антиспам — бинды заблокированы на " + _asBlockMinutes.Value + " мин");
        }

        private void SendNow(string phrase)
        {
            Chat chat = Chat.instance;
            if (chat == null) return;
            // A leading slash means the phrase already names its command. "/w hi" runs "w hi".
            // Otherwise the configured channel is prepended, so "hello" becomes "s hello" by
            // default.
            string line = phrase.StartsWith("/") ? phrase.Substring(1) : _channel.Value.Trim() + " " + phrase;
            chat.TryRunCommand(line);
            ZLog.Log("[FrostChat] отправлено: " + line);
        }

        private void ShowList()
        {
            if (MessageHud.instance == null) return;
            var sb = new StringBuilder("FrostChat (Num+)");
            bool any = false;
            for (int i = 1; i <= 9; i++)
            {
                string p = PhraseFor(i);
                if (!string.IsNullOrWhiteSpace(p))
                {
                    sb.Append("\nNum").Append(i).Append(": ").Append(p);
                    any = true;
                }
            }
            if (!any) sb.Append("\nфраз нет — заполни Num1-9 в SYVALIX.FrostChat.cfg");
            // The same condition as in HandleBind, so the list shows the block only while binds
            // are actually refused.
            if (_asEnabled.Value && DateTime.UtcNow < _blockedUntil)
                sb.Append("\nантиспам: бинды заблокированы до "
                    + _blockedUntil.ToLocalTime().ToString("HH:mm"));
            MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, sb.ToString());
            ZLog.Log("[FrostChat] список фраз выведен в HUD");
        }
    }
}
