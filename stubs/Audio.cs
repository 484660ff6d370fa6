// Stand-in for Unity: audio clips and sources keep a clock and no sound is heard. The microphone is a device
// stand-in: one device whose looping clip is fed, in game time, with the samples of the 16-bit PCM WAV file
// named by the environment variable MICROPHONE_WAV, and with silence without it.
using System;
using System.IO;
using System.Text;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        /// <summary>
        /// The stream argument is ignored in this stub, and every clip keeps all its samples in
        /// memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        /// <summary>Copies samples from offsetSamples on, wrapping round the end of the clip.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[((offsetSamples * channels + i) % data.Length + data.Length) % data.Length];
            return true;
        }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This stub always returns 48000, whereas Unity reports the rate of the actual output
        /// device.
        /// </summary>
        public static int outputSampleRate => 48000;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend;
        public bool loop;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing, paused;
        float position, startAt;

        public bool isPlaying => playing && !paused;
        public float time
        {
            get => playing ? position : startAt;
            set { if (playing) position = value; else startAt = value; }
        }

        public void Play()
        {
            if (clip == null) return;
            position = startAt;
            startAt = 0f;
            playing = true;
            paused = false;
        }
        public void Stop() { playing = false; paused = false; position = 0f; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;

        internal override void Tick()
        {
            if (!isPlaying || clip == null) return;
            position += Engine.FrameStep * Math.Abs(pitch);
            if (position < clip.length) return;
            if (loop) position %= clip.length;
            else Stop();
        }
    }

    public static class Microphone
    {
        static AudioClip clip;
        static float[] wav = new float[0];
        static int wavRate = 1;
        static bool looping, recording;
        static long written;
        static double due;

        /// <summary>
        /// This stub always lists one device named Microphone, whereas Unity lists the machine's
        /// real devices, which may be none.
        /// </summary>
        public static string[] devices => new[] { "Microphone" };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            looping = loop;
            recording = true;
            written = 0;
            due = 0;
            string file = Environment.GetEnvironmentVariable("MICROPHONE_WAV");
            if (!string.IsNullOrEmpty(file)) ReadWav(file);
            else wav = new float[0];
            return clip;
        }

        public static int GetPosition(string deviceName) => clip == null ? 0 : (int)(written % clip.samples);

        internal static void Tick(float seconds)
        {
            if (!recording) return;
            due += seconds * clip.frequency;
            for (; written < (long)due; written++)
            {
                if (!looping && written >= clip.samples) { recording = false; return; }
                long source = written * wavRate / clip.frequency;
                clip.data[written % clip.samples] = source < wav.Length ? wav[source] : 0f;
            }
        }

        internal static void Reset() { recording = false; clip = null; }

        /// <summary>Reads the first channel of a 16-bit PCM WAV file.</summary>
        static void ReadWav(string file)
        {
            using var r = new BinaryReader(File.OpenRead(file));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException(file + " is not a WAV file");
            r.ReadInt32();
            r.ReadBytes(4);
            int channels = 1;
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                int size = r.ReadInt32();
                if (id == "fmt ")
                {
                    byte[] fmt = r.ReadBytes(size);
                    channels = BitConverter.ToInt16(fmt, 2);
                    wavRate = BitConverter.ToInt32(fmt, 4);
                    if (BitConverter.ToInt16(fmt, 14) != 16) throw new InvalidDataException(file + " is not 16-bit PCM");
                }
                else if (id == "data")
                {
                    int frames = size / 2 / channels;
                    wav = new float[frames];
                    for (int i = 0; i < frames; i++)
                    {
                        wav[i] = r.ReadInt16() / 32768f;
                        for (int c = 1; c < channels; c++) r.ReadInt16();
                    }
                    return;
                }
                else r.ReadBytes(size + (size & 1));
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> values = new System.Collections.Generic.Dictionary<string, float>();
        /// <summary>
        /// This stub stores any name and always returns true, and GetFloat returns false until a
        /// name has been set. Unity accepts only the parameters a mixer exposes.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object { }
}
