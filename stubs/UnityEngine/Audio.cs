// Stand-in for Unity's audio: nothing is heard. A played sound lasts one second of real time; the
// mixer keeps its exposed parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FFTWindow { Triangle }

    public class AudioSource : Behaviour
    {
        const float soundLength = 1f;
        float playingUntil = -1f;
        public float volume = 1f;
        public float pitch = 1f;

        public bool isPlaying => Time.realtimeSinceStartup < playingUntil;
        public void Play() => playingUntil = Time.realtimeSinceStartup + soundLength;

        /// <summary>The spectrum of silence.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer(params string[] exposedParameters)
        {
            foreach (string name in exposedParameters) exposed[name] = 0f;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }
}
