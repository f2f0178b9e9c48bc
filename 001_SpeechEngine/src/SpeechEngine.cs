using System;
using System.Linq;
using Utilities;

namespace SpeechEngine
{
    public sealed class SpeechEngine
    {
        private static SpeechEngine _instance = null;
        private string _lastMessage;
        private System.Speech.Synthesis.SpeechSynthesizer _speechSynth;
        private bool _enabled;

        private SpeechEngine()
        {
            string language = Settings.Instance["Language"].ToLower();
            // Culture names carry a region, so a bare "en" would match no voice.
            if (language == "en") { language = "en-US"; }

            _speechSynth = new System.Speech.Synthesis.SpeechSynthesizer();

            var voices = _speechSynth.GetInstalledVoices().Where(v => v.VoiceInfo.Gender == System.Speech.Synthesis.VoiceGender.Female && v.VoiceInfo.Culture.Name == language).ToList();

            if (voices.Count > 0)
            {
                Console.WriteLine("Available Female Voices:");
                foreach (var voice in voices)
                {
                    Console.WriteLine($"- {voice.VoiceInfo.Name} ({voice.VoiceInfo.Culture})");
                }
            }
            else
            {
                Console.WriteLine("No female voice found for the selected language.");
            }

            _speechSynth.Rate = 2;  // (-10 = Slowest, 10 = Fastest)
            _speechSynth.SelectVoiceByHints(System.Speech.Synthesis.VoiceGender.Female, System.Speech.Synthesis.VoiceAge.Adult, 0, new System.Globalization.CultureInfo("en-US"));

            _lastMessage = "";
            _enabled = true;
        }

        public static SpeechEngine GetInstance()
        {
            if (_instance == null) { _instance = new SpeechEngine(); }

            return _instance;
        }

        public void Say(string message)
        {
            if (!_enabled) { return; }
            // A message that arrives while speech is in progress is dropped, not queued, and is
            // not recorded as last, so it can still be spoken on a later call.
            if(_speechSynth.State == System.Speech.Synthesis.SynthesizerState.Speaking) { return; }
            if (!_lastMessage.Equals(message))
            {
                if (Settings.IsConnected)
                {
                    _speechSynth.SpeakAsync(message);
                }
                // Recorded even when not connected, so a repeat of it stays silent after the
                // connection returns.
                _lastMessage = message;
            }
        }

        /// <summary>
        /// Ignores the enabled flag, the speaking check and repeat suppression, and leaves the last
        /// message unchanged.
        /// </summary>
        public void SayCritical(string message)
        {
            if (Settings.IsConnected)
            {
                _speechSynth.SpeakAsync(message);
            }
        }
    }
}
