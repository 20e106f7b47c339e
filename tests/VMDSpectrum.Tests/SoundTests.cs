/*
 * Checks the sound layer end to end. WAV files written by the tests are loaded into a
 * NormalizeSoundBuffer, read as 1024-frame windows or whole, edited and written back, then saved
 * again. Samples become doubles by division by 32767, and for stereo Buffer holds the mean of both
 * channels. Further tests cover generated tones, period wave tables and the helpers that convert
 * between doubles, shorts and bytes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CommonLib.DXSound;
using Microsoft.DirectX.DirectSound;
using Xunit;

namespace VMDSpectrum.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// 32767 reads as exactly 1.0, and -32768 as slightly below -1.
        /// </summary>
        const double Unit = 1.0 / 32767;

        static NormalizeSoundBuffer Open(string path)
        {
            // Each open builds its own sound manager on a new Control.
            return new NormalizeSoundBuffer(path, new MDXSoundManager(new Control()));
        }

        [Fact]
        public void ReadsStereoWindowsScaledWithLeftRightAndMean()
        {
            // left = i, right = 3i
            short[] samples = new short[3000 * 2];
            for (int i = 0; i < 3000; i++)
            {
                samples[2 * i] = (short)i;
                samples[2 * i + 1] = (short)(3 * i);
            }
            NormalizeSoundBuffer buf = Open(TestFiles.WriteWav(samples, 2));
            // Count is in frames: 6000 stereo shorts give 3000.
            Assert.Equal(3000, buf.Count);

            Assert.True(buf.Read());
            Assert.Equal(5 * Unit, buf.Left[5], 12);
            Assert.Equal(15 * Unit, buf.Right[5], 12);
            // The mean of 5 and 15 is 10.
            Assert.Equal(10 * Unit, buf.Buffer[5], 12);
            Assert.Equal(1024, buf.CurrentPosition);

            Assert.True(buf.Read());
            Assert.Equal(1024 * Unit, buf.Left[0], 12);
            // MovePrev steps back one window, from 2048 to 1024.
            buf.MovePrev();
            Assert.Equal(1024, buf.CurrentPosition);

            double[] left, right;
            // A read past the end is cut to the 10 frames that remain, and starts outside 0..2999
            // give null.
            double[] tail = buf.ReadBuffer(2990, 100, out left, out right);
            Assert.Equal(10, tail.Length);
            Assert.Equal(2999 * Unit, left[9], 12);
            Assert.Null(buf.ReadBuffer(-1, 10));
            Assert.Null(buf.ReadBuffer(3000, 10));

            buf.CurrentPosition = 3000;
            Assert.True(buf.IsEndPosition);
            Assert.False(buf.Read());
            // The last window holds the last 952 frames, then zeros.
            buf.CurrentPosition = 2048;
            Assert.True(buf.Read());
            Assert.Equal(2999 * Unit, buf.Left[951], 12);
            Assert.Equal(0, buf.Right[1023]);

            Assert.True(buf.ReadAll());
            Assert.Equal(3000, buf.Buffer.Length);
            // ReadAll gives every frame: (2999 + 3 × 2999) / 2 = 2 × 2999.
            Assert.Equal(2 * 2999 * Unit, buf.Buffer[2999], 12);
        }

        [Fact]
        public void MonoSharesOneArrayAndANonWavFileIsRefused()
        {
            NormalizeSoundBuffer buf = Open(TestFiles.WriteWav(new short[] { 100, -32768, 32767 }, 1));
            Assert.True(buf.ReadAll());
            // One array serves all three, so an edit through any of them shows in all.
            Assert.Same(buf.Buffer, buf.Left);
            Assert.Same(buf.Buffer, buf.Right);
            Assert.Equal(new[] { 100 * Unit, -32768 * Unit, 1.0 }, buf.Buffer);

            Assert.Equal(48000, Open(TestFiles.WriteWav(new short[4], 1, 48000)).DxBuffer.Format.SamplesPerSecond);

            string text = TestFiles.NewPath(".wav");
            File.WriteAllText(text, "not a sound");
            // A text file that is not a WAV throws while opening.
            Assert.ThrowsAny<Exception>(() => Open(text));
        }

        [Fact]
        public void EditedSamplesAreSavedAndReadBack()
        {
            NormalizeSoundBuffer buf = Open(TestFiles.WriteWav(new short[2000], 1));
            buf.ReadAll();
            buf.Buffer[0] = 0.25;
            buf.Buffer[1] = -0.5;
            buf.Buffer[1999] = 3.0;
            // UpdateBuffer writes the edited doubles back into the sound data; 3.0 is clamped, so
            // it reads back as exactly 1.0.
            buf.UpdateBuffer();
            string saved = TestFiles.NewPath(".wav");
            Assert.True(buf.SaveFile(saved));

            NormalizeSoundBuffer again = Open(saved);
            // An edited second window goes back to its own place, and only up to the end.
            Assert.True(again.Read());
            Assert.True(again.Read());
            again.Buffer[0] = 0.75;
            again.UpdateBuffer();
            Assert.True(again.ReadAll());
            // The 16-bit samples hold the edits to about 4 places. The second window started at
            // frame 1024 and held 2000 − 1024 = 976 frames.
            Assert.Equal(0.75, again.Buffer[1024], 4);
            Assert.Equal(2000, again.Count);
            Assert.Equal(0.25, again.Buffer[0], 4);
            Assert.Equal(-0.5, again.Buffer[1], 4);
            Assert.Equal(0, again.Buffer[2]);
            Assert.Equal(1.0, again.Buffer[1999], 12);
        }

        [Fact]
        public void StereoEditsAreWrittenPerChannel()
        {
            NormalizeSoundBuffer buf = Open(TestFiles.WriteWav(new short[8], 2));
            buf.ReadAll();
            buf.Left[3] = 0.5;
            buf.Right[3] = -0.25;
            buf.Left[2] = 1.5;
            // Each channel is written on its own: 1.5 clamps to 1.0, and the mean of frame 3 is
            // (0.5 − 0.25) / 2 = 0.125.
            buf.UpdateBuffer();
            Assert.True(buf.ReadAll());
            Assert.Equal(1.0, buf.Left[2], 12);
            Assert.Equal(0.5, buf.Left[3], 4);
            Assert.Equal(-0.25, buf.Right[3], 4);
            Assert.Equal(0.125, buf.Buffer[3], 4);
        }

        [Fact]
        public void ToneIsMadePlayedAndSavedAsAWav()
        {
            ProgramableSoundBuffer tone = new ProgramableSoundBuffer(new Device());
            Assert.Equal(44100, tone.BufferLength);
            tone.SetWave(new PeriodWaveBuffer(PeriodWaveBuffer.WaveFormType.Sin, 1025), 441, 0.5);
            tone.Play();
            Assert.Equal(0, tone.PlayPosition);
            tone.Stop();
            string path = TestFiles.NewPath(".wav");
            Assert.True(tone.SaveFile(path));

            NormalizeSoundBuffer buf = Open(path);
            Assert.Equal(1, buf.DxBuffer.Format.Channels);
            Assert.Equal(16, buf.DxBuffer.Format.BitsPerSample);
            Assert.True(buf.ReadAll());
            Assert.Equal(44100, buf.Buffer.Length);
            // 441 Hz repeats every 100 samples.
            Assert.Equal(0.5, buf.Buffer[25], 3);
            Assert.Equal(-0.5, buf.Buffer[75], 3);
            // 43937 is 439 periods of 100 samples after 37.
            Assert.Equal(buf.Buffer[37], buf.Buffer[43937], 3);
            using (TestForm form = new TestForm())
            {
                form.Open(path);
                Assert.Equal("VMDSpectrum - sound.wav", form.Text);
            }

            double[] freq = new double[1000];
            double[] amp = new double[1000];
            for (int i = 0; i < 1000; i++)
            {
                freq[i] = 882;
                amp[i] = 4;
            }
            // 882 Hz throughout gives a period of 44100 / 882 = 50 samples over a 1000-sample
            // buffer.
            tone.SetProgramableWave(new PeriodWaveBuffer(PeriodWaveBuffer.WaveFormType.Square, 2), freq, amp, 1000);
            Assert.Equal(1000, tone.BufferLength);
            Assert.True(tone.SaveFile(path));
            buf = Open(path);
            buf.ReadAll();
            // Amplitude 4 is clamped to full scale; the square wave flips every 25 samples.
            Assert.Equal(-32766 * Unit, buf.Buffer[10], 12);
            // The square table starts at -1, so sample 10 is low and sample 35 is high.
            Assert.Equal(32766 * Unit, buf.Buffer[35], 12);

            tone.SetWave(new double[] { 0.5, -0.5 }, 1500, true);
            // The length is 1500 plus the two given samples. Byte 2998 is sample 1499, a 0, and
            // the given samples follow as 0.5 × 32767 truncated to 16383 and its negative.
            Assert.Equal(1502, tone.BufferLength);
            Assert.Equal(new short[] { 0, 16383, -16383 }, tone.Buffer.Read(2998, typeof(short), LockFlag.None, 3));
        }

        [Fact]
        public void PeriodWavesHaveTheirShapesAndFoldThePhase()
        {
            Func<PeriodWaveBuffer.WaveFormType, int, PeriodWaveBuffer> wave = (type, len) => new PeriodWaveBuffer(type, len);
            PeriodWaveBuffer sin = wave(PeriodWaveBuffer.WaveFormType.Sin, 5);
            // The indexer takes a phase in cycles, so 0.25 is the crest.
            Assert.Equal(1, sin[0.25], 12);
            Assert.Equal(-1, sin[0.75], 12);
            // Saw rises from -1 to 1 over a cycle: -1 + 2 × 0.125 = -0.75.
            Assert.Equal(-0.75, wave(PeriodWaveBuffer.WaveFormType.Saw, 5)[0.125], 12);
            Assert.Equal(-1, wave(PeriodWaveBuffer.WaveFormType.Square, 4)[0.2], 12);
            Assert.Equal(1, wave(PeriodWaveBuffer.WaveFormType.Square, 4)[0.8], 12);
            Assert.Equal(1, wave(PeriodWaveBuffer.WaveFormType.Tri, 4)[2 / 3.0], 12);
            Assert.Equal(0.5, wave(PeriodWaveBuffer.WaveFormType.HalfSaw, 5)[0.5], 12);
            Assert.Equal(0.75, wave(PeriodWaveBuffer.WaveFormType.HalfTri, 4)[0.5], 12);

            PeriodWaveBuffer saw = new PeriodWaveBuffer(new double[] { 0, 1, 0 });
            Assert.Equal(0.5, saw[0.25], 12);
            // Phases fold into 0..1: 2.25 reads as 0.25, -0.25 as 0.75 and -1.3 as 0.7.
            Assert.Equal(saw[0.25], saw[2.25], 12);
            Assert.Equal(saw[0.75], saw[-0.25], 12);
            Assert.Equal(saw[0.7], saw[-1.3], 12);
        }

        [Fact]
        public void ConversionsSplitScaleAndClamp()
        {
            BufferConvertHelper.ShortStereo stereo = BufferConvertHelper.ConvertShortStereo(new short[] { 1, 2, 3, 4, 5 });
            // Interleaved samples split into even and odd positions, and a trailing odd sample is
            // dropped.
            Assert.Equal(new short[] { 1, 3 }, stereo.Left);
            Assert.Equal(new short[] { 2, 4 }, stereo.Right);
            Assert.Equal(new byte[] { 9 }, BufferConvertHelper.ConvertByteStereo(new byte[] { 9, 8 }).Left);

            // Values are scaled by 32767 and truncated toward zero, so -0.5 gives -16383; two
            // arrays are interleaved.
            Assert.Equal(new short[] { 32767, -16383, 0 }, BufferConvertHelper.BufferizeShort(new[] { 1.0, -0.5, 0 }));
            Assert.Equal(new short[] { 32767, -32767 }, BufferConvertHelper.BufferizeShort(new[] { 1.0 }, new[] { -1.0 }));
            // Bytes are (v + 1) × 127.5 truncated, so 0 gives 127.
            Assert.Equal(new byte[] { 0, 127, 255 }, BufferConvertHelper.BufferizeByte(new[] { -1.0, 0, 1.0 }));
            Assert.Equal(new byte[] { 0, 255 }, BufferConvertHelper.BufferizeByte(new[] { -1.0 }, new[] { 1.0 }));
            // Little-endian: 0x1234 gives 34 12, and -1 gives FF FF.
            Assert.Equal(new byte[] { 0x34, 0x12, 0xFF, 0xFF }, BufferConvertHelper.ShortsToBytes(new short[] { 0x1234, -1 }));

            // 8-bit bytes map back to the same bytes.
            byte[] bytes = { 0, 1, 127, 128, 254, 255 };
            double[] scaled = BufferConvertHelper.NormalizeBytes(bytes);
            BufferConvertHelper.Normalize(scaled);
            Assert.Equal(bytes, BufferConvertHelper.BufferizeByte(scaled));

            double[] values = { -2, 2, 0.5, double.NaN };
            // Normalize clamps to -1..1 in place and passes NaN through.
            BufferConvertHelper.Normalize(values);
            Assert.Equal(new[] { -1, 1, 0.5, double.NaN }, values);

            SecondaryBuffer raw = new SecondaryBuffer(new BufferDescription() { BufferBytes = 4 }, new Device());
            // A buffer whose format was never set has no recognized type.
            Assert.Equal(BufferConvertHelper.BufferType.None, BufferConvertHelper.GetBufferType(raw));
        }
    }
}
