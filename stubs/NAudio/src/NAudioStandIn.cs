// STAND-IN for two parts of NAudio that cannot be had here: AudioFileReader (the NAudio package
// that holds it does not load on net48 under Mono) and the WaveOutEvent output device (winmm.dll,
// Windows only). AudioFileReader hands .wav files to NAudio.Core's WaveFileReader and .mp3 files
// to NLayer; WaveOutEvent pulls samples from its provider in real time and drops them, as a sound
// card with no speaker would. Mixing, volume and resampling stay NAudio.Core's own.
using NLayer;

namespace NAudio.Wave
{
    /// <summary>Reads a .wav or .mp3 file as float samples.</summary>
    public class AudioFileReader : ISampleProvider, IDisposable
    {
        private readonly IDisposable _source;
        private readonly ISampleProvider _samples;

        public AudioFileReader(string fileName)
        {
            if (Path.GetExtension(fileName).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                var mp3 = new MpegFile(fileName);
                _source = mp3;
                _samples = new Mp3Samples(mp3);
            }
            else
            {
                var wav = new WaveFileReader(fileName);
                _source = wav;
                _samples = wav.ToSampleProvider();
            }
        }

        public WaveFormat WaveFormat => _samples.WaveFormat;

        public int Read(float[] buffer, int offset, int count) => _samples.Read(buffer, offset, count);

        public void Dispose() => _source.Dispose();

        private sealed class Mp3Samples : ISampleProvider
        {
            private readonly MpegFile _file;

            public Mp3Samples(MpegFile file)
            {
                _file = file;
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(file.SampleRate, file.Channels);
            }

            public WaveFormat WaveFormat { get; }

            public int Read(float[] buffer, int offset, int count) => _file.ReadSamples(buffer, offset, count);
        }
    }

    /// <summary>An output device with no sound card: it reads its provider at playback speed.</summary>
    public class WaveOutEvent : IWavePlayer
    {
        private IWaveProvider _provider;
        private Thread _thread;
        private volatile PlaybackState _state = PlaybackState.Stopped;

        public int DesiredLatency { get; set; } = 100;

        public float Volume { get; set; } = 1f;

        public PlaybackState PlaybackState => _state;

        public WaveFormat OutputWaveFormat => _provider?.WaveFormat;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider) => _provider = waveProvider;

        public void Play()
        {
            if (_provider == null) throw new InvalidOperationException("Init must be called before Play.");
            if (_state == PlaybackState.Playing) return;
            _state = PlaybackState.Playing;
            if (_thread == null)
            {
                _thread = new Thread(Pump) { IsBackground = true, Name = "WaveOutEvent stand-in" };
                _thread.Start();
            }
        }

        public void Pause() => _state = PlaybackState.Paused;

        public void Stop() => _state = PlaybackState.Stopped;

        public void Dispose() => Stop();

        private void Pump()
        {
            var format = _provider.WaveFormat;
            var buffer = new byte[Math.Max(format.BlockAlign, format.AverageBytesPerSecond * DesiredLatency / 1000 / format.BlockAlign * format.BlockAlign)];
            Exception error = null;
            try
            {
                while (_state != PlaybackState.Stopped)
                {
                    if (_state == PlaybackState.Playing && _provider.Read(buffer, 0, buffer.Length) == 0)
                        break;
                    Thread.Sleep(DesiredLatency);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            _state = PlaybackState.Stopped;
            _thread = null;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
        }
    }
}
