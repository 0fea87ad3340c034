using System;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace ElraTec.Util
{
    /// <summary>
    /// Plays one audio file through WaveOut (NAudio 3's WaveOutEvent) at ProcessorStream.Tempo.
    /// PlaybackStopped is raised with true at the end of the audio and after Stop.
    /// </summary>
    public class SoundProcessor : IDisposable
    {
        public WaveOut WaveOut { get; private set; }
        public TempoStream ProcessorStream { get; private set; }
        public event EventHandler<bool> PlaybackStopped;

        public void OpenFile(string path)
        {
            Close();
            ProcessorStream = new TempoStream(new AudioFileReader(path));
            WaveOut = new WaveOut();
            WaveOut.PlaybackStopped += (s, e) => PlaybackStopped?.Invoke(this, true);
            WaveOut.Init(ProcessorStream);
        }

        /// <summary>Starts or resumes; after the end of the audio it starts over.</summary>
        public void Play()
        {
            if (ProcessorStream is null) return;
            if (ProcessorStream.Position >= ProcessorStream.Length) ProcessorStream.Position = 0;
            WaveOut.Play();
        }

        public void Pause() => WaveOut?.Pause();
        public void Stop() => WaveOut?.Stop();

        public void Close()
        {
            WaveOut?.Dispose();
            ProcessorStream?.Dispose();
            WaveOut = null;
            ProcessorStream = null;
        }

        public void Dispose() => Close();
    }

    /// <summary>
    /// Changes speed but not pitch (WSOLA): 40 ms Hann frames taken every Tempo * 20 ms of source, each
    /// shifted up to 10 ms to best continue the last one, overlap-added every 20 ms of output.
    /// Output is 32-bit float; Position, Length and CurrentTime are in source time.
    /// </summary>
    public class TempoStream : WaveStream
    {
        private readonly WaveStream source;
        private readonly ISampleProvider samples;
        private readonly int ch, n, hop, seek, stride;
        private readonly float[] ola;
        private float[] input;
        private long inStart, prev; // source frames: first buffered, last taken
        private double ana, pos;    // source frames: next nominal, output playhead
        private int ready;          // finished frames at the start of ola

        public TempoStream(WaveStream source)
        {
            this.source = source;
            samples = source.ToSampleProvider();
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, ch = source.WaveFormat.Channels);
            n = WaveFormat.SampleRate / 25 & ~1;
            hop = n / 2;
            seek = n / 4;
            stride = ch * Math.Max(1, WaveFormat.SampleRate / 8000); // search on channel 0 at ~8 kHz
            ola = new float[n * ch];
            Position = source.Position / source.BlockAlign * BlockAlign;
        }

        public float Tempo { get; set; } = 1;
        public override WaveFormat WaveFormat { get; }
        public override long Length => source.Length / source.BlockAlign * BlockAlign;

        public override long Position
        {
            get => (long)pos * BlockAlign;
            set
            {
                lock (ola)
                {
                    source.Position = value / BlockAlign * source.BlockAlign;
                    ana = pos = inStart = value / BlockAlign;
                    prev = inStart - hop;
                    input = new float[0];
                    ready = 0;
                    Array.Clear(ola);
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

        public override int Read(Span<byte> buffer)
        {
            var output = MemoryMarshal.Cast<byte, float>(buffer);
            int done = 0, want = output.Length / ch;
            lock (ola)
            {
                while (done < want && (ready > 0 || Step()))
                {
                    int k = Math.Min(ready, want - done);
                    ola.AsSpan(0, k * ch).CopyTo(output.Slice(done * ch));
                    ola.AsSpan(k * ch).CopyTo(ola);
                    Array.Clear(ola, (n - k) * ch, k * ch);
                    ready -= k;
                    done += k;
                    pos = Math.Min(pos + k * (double)Tempo, source.Length / source.BlockAlign);
                }
            }
            return done * ch * 4;
        }

        private bool Step()
        {
            long nominal = (long)ana, best = nominal;
            int have = input.Length, got = 0, r;
            Array.Resize(ref input, (int)(nominal + seek + n - inStart) * ch);
            while (have + got < input.Length && (r = samples.Read(input.AsSpan(have + got))) > 0) got += r;
            Array.Resize(ref input, have + got);
            if (nominal >= inStart + input.Length / ch) return false;
            double bestScore = double.MinValue;
            for (long k = Math.Max(nominal - seek, inStart); k <= nominal + seek; k++)
            {
                double dot = 0, energy = 1e-9;
                for (int i = 0; i < hop * ch; i += stride)
                {
                    dot += At(k * ch + i) * At((prev + hop) * ch + i);
                    energy += At(k * ch + i) * At(k * ch + i);
                }
                if (dot / Math.Sqrt(energy) > bestScore) (bestScore, best) = (dot / Math.Sqrt(energy), k);
            }
            for (int i = 0; i < n * ch; i++) ola[i] += (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * (i / ch) / n)) * At(best * ch + i);
            prev = best;
            ana += hop * Math.Max(Tempo, 0.05);
            ready = hop;
            long keep = Math.Min(Math.Min(prev + hop, (long)ana - seek), inStart + input.Length / ch); // no later frame reads before this; never past what is buffered
            if (keep - inStart > 4 * n)
            {
                input = input[(int)((keep - inStart) * ch)..];
                inStart = keep;
            }
            return true;
        }

        private float At(long i) => (i -= inStart * ch) >= 0 && i < input.Length ? input[i] : 0;

        protected override void Dispose(bool disposing)
        {
            if (disposing) source.Dispose();
            base.Dispose(disposing);
        }
    }
}
