// Stand-in for the Unity engine's audio (UnityEngine, UnityEngine.Networking): clips hold their
// decoded samples (MP3 through NLayer, WAV through NAudio), sources keep time on the DSP clock and
// analyse their spectrum with NAudio's FFT. No sound is played. Not Unity.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Dsp;
using NAudio.Wave;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, WAV, MPEG }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public static class AudioSettings
    {
        public static double dspTime => Engine.clock;
    }

    public class AudioClip : Object
    {
        internal float[] data; // interleaved samples
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        delegate int Reader(Span<float> buffer);

        internal static AudioClip FromFile(string path, string name)
        {
            if (path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                using var mp3 = new NLayer.MpegFile(path);
                return Decode(name, mp3.Channels, mp3.SampleRate, mp3.ReadSamples);
            }
            using var wav = new WaveFileReader(path);
            return Decode(name, wav.WaveFormat.Channels, wav.WaveFormat.SampleRate, wav.ToSampleProvider().Read);
        }

        static AudioClip Decode(string name, int channels, int frequency, Reader read)
        {
            var all = new List<float>();
            var buffer = new float[4096 * channels];
            for (int n; (n = read(buffer)) > 0;) all.AddRange(new ArraySegment<float>(buffer, 0, n));
            return new AudioClip { name = name, channels = channels, frequency = frequency, data = all.ToArray() };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool playOnAwake = true;
        double startTime = double.NaN;

        public bool isPlaying => clip != null && AudioSettings.dspTime < startTime + clip.length;
        public void PlayScheduled(double time) => startTime = time;
        /// <summary>
        /// Does nothing here, unlike Unity, which plays the clip once through the source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        // The magnitude spectrum of the clip's samples just before the play position.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples);
            int size = samples.Length * 2, m = (int)Math.Log2(size);
            long end = isPlaying ? (long)((AudioSettings.dspTime - startTime) * clip.frequency) : -1;
            if (end < 0) return;
            var fft = new Complex[size];
            for (int i = 0; i < size; i++)
            {
                long frame = end - size + i;
                float s = frame >= 0 && frame < clip.samples ? clip.data[frame * clip.channels + channel] : 0;
                // Only BlackmanHarris is applied; every other FFTWindow acts as Rectangular here,
                // unlike Unity, which applies each window.
                fft[i].X = s * (float)(window == FFTWindow.BlackmanHarris ? FastFourierTransform.BlackmanHarrisWindow(i, size) : 1);
            }
            FastFourierTransform.FFT(true, m, fft);
            for (int i = 0; i < samples.Length; i++) samples[i] = MathF.Sqrt(fft[i].X * fft[i].X + fft[i].Y * fft[i].Y);
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public Result result { get; private set; }
        public string error { get; private set; }
        internal string url;
        internal AudioClip clip;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                // Only file URIs are read, at once and on this call, unlike Unity, whose request
                // runs asynchronously and also fetches over the network.
                string path = new Uri(url).LocalPath;
                clip = AudioClip.FromFile(path, Path.GetFileNameWithoutExtension(path));
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = e is IOException ? Result.ConnectionError : Result.DataProcessingError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { url = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
