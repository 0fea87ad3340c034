// Stand-in for NAudio.Extras' CachedSound and AudioPlaybackEngine (a mixer playing through WaveOut, NAudio 3's WaveOutEvent).
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NAudio.Extras
{
    /// <summary>A whole audio file held in memory as float samples.</summary>
    public class CachedSound
    {
        public float[] AudioData { get; }
        public WaveFormat WaveFormat { get; }

        public CachedSound(string audioFileName)
        {
            using var reader = new AudioFileReader(audioFileName);
            using var bytes = new MemoryStream();
            reader.CopyTo(bytes);
            WaveFormat = reader.WaveFormat;
            AudioData = MemoryMarshal.Cast<byte, float>(bytes.GetBuffer().AsSpan(0, (int)bytes.Length)).ToArray();
        }
    }

    public class AudioPlaybackEngine : IDisposable
    {
        private readonly WaveOut outputDevice = new();
        private readonly MixingSampleProvider mixer;

        public AudioPlaybackEngine(int sampleRate, int channelCount)
        {
            mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channelCount)) { ReadFully = true };
            outputDevice.Init(mixer);
            outputDevice.Play();
        }

        public void PlaySound(CachedSound sound) => mixer.AddMixerInput(new RawSourceWaveStream(
            new MemoryStream(MemoryMarshal.AsBytes(sound.AudioData.AsSpan()).ToArray()), sound.WaveFormat).ToSampleProvider());

        public void Dispose() => outputDevice.Dispose();
    }
}
