// Stand-in for System.Speech, which Mono does not have: the speech synthesizer members that
// 001_SpeechEngine calls. Speaking is a device's work; the text is handed to espeak-ng when it is
// installed, and dropped otherwise.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Speech.Synthesis
{
    public enum VoiceGender { NotSet, Male, Female, Neutral }

    public enum VoiceAge { NotSet = 0, Child = 10, Teen = 15, Adult = 30, Senior = 65 }

    public enum SynthesizerState { Ready, Speaking, Paused }

    public class VoiceInfo
    {
        internal VoiceInfo(string name, CultureInfo culture, VoiceGender gender)
        {
            Name = name;
            Culture = culture;
            Gender = gender;
        }

        public string Name { get; }
        public CultureInfo Culture { get; }
        public VoiceGender Gender { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo info) { VoiceInfo = info; }

        public VoiceInfo VoiceInfo { get; }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        static readonly string espeak = new[] { "/usr/bin/espeak-ng", "/usr/local/bin/espeak-ng" }.FirstOrDefault(File.Exists);

        Process speaking;
        string voice = "en-us+f3";

        /// <summary>-10 (slowest) to 10 (fastest).</summary>
        public int Rate { get; set; }

        public SynthesizerState State
        {
            get { return speaking != null && !speaking.HasExited ? SynthesizerState.Speaking : SynthesizerState.Ready; }
        }

        /// <summary>espeak-ng gives every language with male and female variants: the voices are en-US in both.</summary>
        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            var voices = espeak == null ? new InstalledVoice[0] : new[]
            {
                new InstalledVoice(new VoiceInfo("espeak-ng en-us female", new CultureInfo("en-US"), VoiceGender.Female)),
                new InstalledVoice(new VoiceInfo("espeak-ng en-us male", new CultureInfo("en-US"), VoiceGender.Male)),
            };
            return new ReadOnlyCollection<InstalledVoice>(voices);
        }

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age, int voiceAlternate, CultureInfo culture)
        {
            voice = culture.Name.ToLowerInvariant() + (gender == VoiceGender.Female ? "+f3" : "+m3");
        }

        public void SpeakAsync(string textToSpeak)
        {
            if (espeak == null)
                return;
            // espeak-ng speaks 175 words a minute by default; Rate moves that by a tenth per step.
            int wordsPerMinute = (int)(175 * (1 + Rate / 10.0));
            var start = new ProcessStartInfo(espeak, string.Format("-v {0} -s {1} --stdin", voice, wordsPerMinute))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true,
            };
            try
            {
                speaking = Process.Start(start);
                speaking.StandardInput.Write(textToSpeak);
                speaking.StandardInput.Close();
            }
            catch (Exception)
            {
                speaking = null;
            }
        }

        public void Dispose()
        {
            speaking?.Dispose();
        }
    }
}
