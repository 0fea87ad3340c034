using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ElraTec.Model;
using ElraTec.Util;
using NAudio.Wave;
using Xunit;

namespace ElraTec.Tests
{
    /// <summary>
    /// Text to speech (Text2SpeechViewModel.Submit), speech to text (Speech2TextViewModel's upload,
    /// task and polling) and the edit dialog's tempo stream.
    /// </summary>
    public class SpeechTests
    {
        private static T2S Speak(string text, string ext) => new T2S
        {
            Tex = text,
            Per = 0,
            Ext = ext,
            Fn = Path.Combine(Directory.CreateTempSubdirectory().FullName, "out." + ext)
        };

        [Fact]
        public async Task SynthesisesMp3AndWav()
        {
            await StandIn.Server;
            var token = await BaiDuAPI.GetAccessTokenAsync();

            var mp3 = Speak("你好，世界", "mp3");
            Assert.Equal((true, mp3.Fn), await BaiDuAPI.Text2AudioAsync(token, mp3));
            var bytes = File.ReadAllBytes(mp3.Fn);
            Assert.True(Encoding.ASCII.GetString(bytes, 0, 3) == "ID3" || (bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0));

            var wav = Speak("你好，世界", "wav");
            Assert.Equal((true, wav.Fn), await BaiDuAPI.Text2AudioAsync(token, wav));
            bytes = File.ReadAllBytes(wav.Fn);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal("WAVE", Encoding.ASCII.GetString(bytes, 8, 4));
        }

        [Fact]
        public async Task LongerTextGivesLongerAudio()
        {
            await StandIn.Server;
            var token = await BaiDuAPI.GetAccessTokenAsync();
            var shortText = Speak("你好", "wav");
            var longText = Speak("你好，今天天气很好，我们一起去公园散步吧。", "wav");
            await BaiDuAPI.Text2AudioAsync(token, shortText);
            await BaiDuAPI.Text2AudioAsync(token, longText);

            using var a = new WaveFileReader(shortText.Fn);
            using var b = new WaveFileReader(longText.Fn);
            Assert.True(b.TotalTime > a.TotalTime * 2, $"{a.TotalTime} / {b.TotalTime}");
        }

        [Fact]
        public async Task RefusedSynthesisSavesNothing()
        {
            await StandIn.Server;
            var t = Speak("你好", "mp3");
            Assert.Equal((false, "access token invalid or no longer valid"), await BaiDuAPI.Text2AudioAsync("not-a-token", t));
            Assert.False(File.Exists(t.Fn));

            t = Speak("", "mp3");
            Assert.Equal((false, "tex is empty"), await BaiDuAPI.Text2AudioAsync(await BaiDuAPI.GetAccessTokenAsync(), t));
            Assert.False(File.Exists(t.Fn));
        }

        private static string Sine(double seconds)
        {
            var fn = Path.Combine(Directory.CreateTempSubdirectory().FullName, "录音.wav");
            var format = new WaveFormat(16000, 16, 1);
            using var writer = new WaveFileWriter(fn, format);
            for (int i = 0; i < seconds * format.SampleRate; i++)
            {
                writer.WriteSample((float)Math.Sin(2 * Math.PI * 440 * i / format.SampleRate) / 2);
            }

            return fn;
        }

        private static async Task<(State, string)> RecogniseAsync(string token, string url)
        {
            var (created, taskId) = await BaiDuAPI.CreateTaskAsync(token, url, "wav");
            Assert.True(created, taskId);
            for (int i = 0; i < 50; i++)
            {
                var (state, text) = await BaiDuAPI.QueryTaskAsync(token, taskId);
                if (state != State.转换中)
                {
                    return (state, text);
                }

                await Task.Delay(100);
            }

            throw new TimeoutException(taskId);
        }

        [Fact]
        public async Task UploadsAndRecognisesAudio()
        {
            await StandIn.Server;
            var (posted, url) = await Common.PostFileAsync(Sine(1.5));
            Assert.True(posted);

            var (state, text) = await RecogniseAsync(await BaiDuAPI.GetAccessTokenAsync(), url);
            Assert.Equal(State.转换成功, state);
            Assert.Contains("1.5", text);
        }

        [Fact]
        public async Task RecognitionFailuresReachTheCaller()
        {
            await StandIn.Server;
            var token = await BaiDuAPI.GetAccessTokenAsync();
            var empty = Path.Combine(Directory.CreateTempSubdirectory().FullName, "empty.wav");
            File.WriteAllBytes(empty, Array.Empty<byte>());
            var (posted, url) = await Common.PostFileAsync(empty);
            Assert.True(posted);
            Assert.Equal((State.转换失败, "speech quality error."), await RecogniseAsync(token, url));

            Assert.Equal((State.转换失败, "任务不存在"), await BaiDuAPI.QueryTaskAsync(token, "no-such-task"));
            Assert.Equal((false, "Access token invalid or no longer valid"), await BaiDuAPI.CreateTaskAsync("not-a-token", url, "wav"));
        }

        [Fact]
        public void DoubleTempoPlaysInHalfTheFramesToTheEnd()
        {
            var fn = Sine(16962 / 16000.0); // a length whose last steps once trimmed past the buffered input
            long Frames(float t)
            {
                using var stream = new TempoStream(new WaveFileReader(fn)) { Tempo = t };
                var buffer = new byte[4096];
                long bytes = 0;
                for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0;)
                {
                    bytes += n;
                }

                Assert.Equal(stream.Length, stream.Position);
                return bytes / stream.WaveFormat.BlockAlign;
            }

            Assert.True(Frames(1.5f) > 0);
            Assert.InRange(Frames(2) / (double)Frames(1), 0.475, 0.525);
        }
    }
}
