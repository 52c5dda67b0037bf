/*
 * Plays short sound effects with low delay by decoding each file once into memory and mixing
 * playback instances into one output stream. Load converts a file to 44.1 kHz stereo float samples
 * and stores them under an integer ID. Play wraps the stored samples in a new reader with its own
 * volume and adds it to the shared mixer. The output device reads the mixer through a master
 * volume stage. The constructor starts playback at once, so later sounds are heard as soon as the
 * mixer is next read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Hand_and_foot
{
    public class Sound_manager : IDisposable
    {
        private readonly IWavePlayer outputDevice;
        private readonly MixingSampleProvider mixer;
        /// <summary>
        /// Decoded sounds keyed by the ID passed to Load; here an entry, once stored, is never
        /// replaced or removed.
        /// </summary>
        private readonly Dictionary<int, CachedSound> cache = new();

        /// <summary>
        /// Sits between the mixer and the output device, so one setting scales every sound playing
        /// at once.
        /// </summary>
        private readonly VolumeSampleProvider masterVolume;

        public float MasterVolume
        {
            get => masterVolume.Volume;
            // Values outside 0 to 1 are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
            set => masterVolume.Volume = Math.Clamp(value, 0f, 1f);
        }

        public Sound_manager()
        {
            // Every mixer input must share this format, and the mixer rejects inputs that differ,
            // so Load converts each file to match. ReadFully makes the mixer return silence when
            // it has no inputs, so the output device keeps running instead of stopping.
            mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 2))
            {
                ReadFully = true
            };

            masterVolume = new VolumeSampleProvider(mixer)
            {
                Volume = 1.0f
            };

            outputDevice = new WaveOutEvent();
            outputDevice.Init(masterVolume);
            outputDevice.Play();
        }

        /// <summary>
        /// Loads an audio file, converts it to low-latency format, and caches it.
        /// </summary>
        /// <param name="soundId">Unique ID for the sound.</param>
        /// <param name="filePath">Path to WAV or MP3 file.</param>
        /// <param name="defaultVolume">Default volume for this sound (0.0 to 1.0).</param>
        public void Load(int soundId, string filePath, float defaultVolume = 1.0f)
        {
            // A repeated ID keeps the first sound loaded; the new path and volume are ignored.
            if (cache.ContainsKey(soundId))
                return;

            using var reader = new AudioFileReader(filePath);
            ISampleProvider sampleProvider = new WdlResamplingSampleProvider(reader, 44100);

            // Mono sources are copied into both channels to match the two-channel mixer.
            if (sampleProvider.WaveFormat.Channels == 1)
                sampleProvider = new MonoToStereoSampleProvider(sampleProvider);

            var allSamples = new List<float>();
            // Holds one second of audio per read: 44100 frames times 2 channels gives 88200
            // floats.
            float[] buffer = new float[sampleProvider.WaveFormat.SampleRate * sampleProvider.WaveFormat.Channels];
            int read;
            // Read returns 0 at the end of the file, which ends the loop; the reader is disposed
            // on leaving the method because every sample has been copied.
            while ((read = sampleProvider.Read(buffer, 0, buffer.Length)) > 0)
            {
                allSamples.AddRange(buffer.AsSpan(0, read).ToArray());
            }

            cache[soundId] = new CachedSound(allSamples.ToArray(), sampleProvider.WaveFormat, defaultVolume);
        }

        /// <summary>
        /// Plays a cached sound with optional override volume.
        /// </summary>
        /// <param name="soundId">Sound ID to play.</param>
        /// <param name="volume">Optional volume multiplier (0.0 to 1.0).</param>
        public void Play(int soundId, float volume = 1.0f)
        {
            // Unknown IDs are ignored silently, including any ID whose Load threw before caching.
            if (!cache.TryGetValue(soundId, out var cached))
                return;

            // A new reader for each call gives each playback its own position, so one sound can
            // overlap itself.
            var cachedSampleProvider = new CachedSoundSampleProvider(cached);

            var volumeProvider = new VolumeSampleProvider(cachedSampleProvider)
            {
                Volume = Math.Clamp(volume * cached.DefaultVolume, 0f, 1f)
            };

            // The mixer drops this input once it returns fewer samples than requested, which
            // happens when the sound ends.
            mixer.AddMixerInput(volumeProvider);
        }

        public void Dispose()
        {
            outputDevice?.Dispose();
        }
    }

    public class CachedSound
    {
        public float[] AudioData { get; }
        public WaveFormat WaveFormat { get; }
        public float DefaultVolume { get; }

        public CachedSound(float[] audioData, WaveFormat waveFormat, float defaultVolume = 1.0f)
        {
            AudioData = audioData;
            WaveFormat = waveFormat;
            // Clamped here so that Play multiplies by a default already within 0 to 1.
            DefaultVolume = Math.Clamp(defaultVolume, 0f, 1f);
        }
    }

    public class CachedSoundSampleProvider : ISampleProvider
    {
        private readonly CachedSound cachedSound;
        /// <summary>
        /// Index into AudioData of the next sample to hand out; it only moves forward.
        /// </summary>
        private long position;

        public CachedSoundSampleProvider(CachedSound cachedSound)
        {
            this.cachedSound = cachedSound;
        }

        public WaveFormat WaveFormat => cachedSound.WaveFormat;

        public int Read(float[] buffer, int offset, int count)
        {
            // Copies at most what remains. With 100 samples left and a request for 88200, it
            // copies 100. At the end toCopy is 0, and the mixer treats the sound as finished.
            long available = cachedSound.AudioData.Length - position;
            long toCopy = Math.Min(available, count);

            Array.Copy(cachedSound.AudioData, position, buffer, offset, toCopy);
            position += toCopy;

            return (int)toCopy;
        }
    }
}
