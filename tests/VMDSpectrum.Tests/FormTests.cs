/*
 * Drives the main form through a subclass that opens its protected steps, with the sample rate
 * fixed at 44100 and 30 frames per second. The tests check control and menu state, the byte layout
 * of a saved motion file, how keys split into parts, how the level range is chosen, and the band
 * axes. Motion sets the fields directly, so key building runs without a sound file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VmdData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VMDSpectrum.Tests
{
    /// <summary>Form1 with its protected steps opened to the tests.</summary>
    class TestForm : Form1
    {
        public void Open(string path) { OpenWaveFile(path); }
        public bool Save(string path) { return SaveMotion(path); }
        public bool ReadSettings() { return GetParameter(); }
        public double RangeMin { get { return m_rangeMin; } }
        public double RangeMax { get { return m_rangeMax; } }
        public double[] BandAxis(int count, bool log) { return CreateBandAxis(count, 44100, log); }
        /// <summary>
        /// One frame is 44100 / 30 = 1470 samples, and the results show that skip s steps s + 1
        /// frames: skip 2 gives 4410.
        /// </summary>
        public double MoveSize(int skip) { return GetFrameMoveSize(44100, 30, skip); }

        /// <summary>
        /// The band count comes from the first entry, so the list must not be empty; skip 1 puts
        /// keys on frames 0, 2, 4 and so on.
        /// </summary>
        public List<VmdSkin> Motion(List<double[]> bands, double min, double max, bool reverse)
        {
            m_bandSpectList = bands;
            m_bandCount = bands[0].Length;
            m_rangeMin = min;
            m_rangeMax = max;
            m_revFlag = reverse;
            m_skinName = "band";
            m_frameSkip = 1;
            return BandSpectrumListToMotion();
        }

        /// <summary>
        /// Searches nested controls too and casts the first match; a missing name throws when index
        /// 0 is read.
        /// </summary>
        public T Get<T>(string name) where T : Control { return (T)Controls.Find(name, true)[0]; }
        /// <summary>
        /// Items of the first top-level menu: 0 is the open command and 1 the save command.
        /// </summary>
        public ToolStripMenuItem Item(int index)
        {
            return (ToolStripMenuItem)((ToolStripMenuItem)MainMenuStrip.Items[0]).DropDownItems[index];
        }
    }

    public class FormTests
    {
        // 1 s of a 1532 Hz tone (the 11th of 15 log bands) at half scale, then 1 s of silence.
        static string ToneThenSilence()
        {
            // Two seconds of 16-bit stereo; only the first 44100 frames are written, so the second
            // second stays zero.
            short[] samples = new short[44100 * 2 * 2];
            for (int i = 0; i < 44100; i++)
            {
                // 1532 Hz is close to the log axis point 22050^(11/15) ≈ 1531.7 Hz at index 10,
                // the 11th band.
                short s = (short)(16000 * Math.Sin(2 * Math.PI * 1532 * i / 44100.0));
                samples[2 * i] = s;
                samples[2 * i + 1] = s;
            }
            return TestFiles.WriteWav(samples, 2);
        }

        [Fact]
        public void StartsWithSettingsAndSaveDisabled()
        {
            using (TestForm form = new TestForm())
            {
                Assert.Equal("VMDSpectrum", form.Text);
                Assert.NotNull(form.Icon);
                Assert.False(form.Get<Panel>("panel1").Enabled);
                Assert.False(form.Item(1).Enabled);
                Assert.Equal(Keys.Control | Keys.O, form.Item(0).ShortcutKeys);
                Assert.Equal(Keys.Control | Keys.S, form.Item(1).ShortcutKeys);
            }
        }

        [Fact]
        public void OpeningAWavEnablesTheSettingsAndAutoRangeTogglesTheManualRange()
        {
            string path = ToneThenSilence();
            using (TestForm form = new TestForm())
            {
                form.Open(path);
                Assert.Equal("VMDSpectrum - sound.wav", form.Text);
                Assert.True(form.Get<Panel>("panel1").Enabled);
                Assert.True(form.Item(1).Enabled);

                CheckBox auto = form.Get<CheckBox>("chkAutoRange");
                TextBox min = form.Get<TextBox>("txtRangeMin");
                Assert.False(min.Enabled);
                auto.Checked = false;
                Assert.True(min.Enabled);
                auto.Checked = true;
                Assert.False(min.Enabled);
            }
        }

        [Fact]
        public void SavesOneMorphKeyPerBandEveryThirdFrame()
        {
            string wav = ToneThenSilence();
            string vmd = Path.ChangeExtension(wav, ".vmd");
            using (TestForm form = new TestForm())
            {
                form.Open(wav);
                Assert.True(form.Save(vmd));
            }

            byte[] bytes = File.ReadAllBytes(vmd);
            // The 25-byte key is padded to 30 bytes; then comes the model name at byte 30, ending
            // in a zero, the bone count at 50 and the morph count at 54.
            Assert.Equal("Vocaloid Motion Data 0002\0\0\0\0\0", Encoding.ASCII.GetString(bytes, 0, 30));
            Assert.Equal("VMDSpectrum", Encoding.ASCII.GetString(bytes, 30, 11));
            Assert.Equal(0, bytes[41]);
            Assert.Equal(0u, BitConverter.ToUInt32(bytes, 50));
            // 88200 samples in steps of 4410 give 20 frames of 15 bands.
            int count = (int)BitConverter.ToUInt32(bytes, 54);
            Assert.Equal(20 * 15, count);
            // 58 header bytes, 23 per record, and 8 for the zero camera and light counts.
            Assert.Equal(58 + count * 23 + 8, bytes.Length);

            float[,] weights = new float[20, 15];
            for (int k = 0; k < count; k++)
            {
                // Records run frame by frame and band by band within a frame: the name with a zero
                // after it, the frame number at +15 and the weight at +19.
                int at = 58 + k * 23;
                string name = "band" + (k % 15 + 1);
                Assert.Equal(name, Encoding.ASCII.GetString(bytes, at, name.Length));
                Assert.Equal(0, bytes[at + name.Length]);
                Assert.Equal((uint)(k / 15 * 3), BitConverter.ToUInt32(bytes, at + 15));
                weights[k / 15, k % 15] = BitConverter.ToSingle(bytes, at + 19);
            }
            // During the tone the 11th band sits at the top of the range and the others below
            // half; in the silence every level falls to the bottom, giving weight 0.
            for (int frame = 0; frame < 10; frame++)
            {
                Assert.Equal(1f, weights[frame, 10]);
                for (int band = 0; band < 15; band++)
                {
                    Assert.True(band == 10 || weights[frame, band] < 0.5f);
                }
            }
            for (int frame = 10; frame < 20; frame++)
            {
                for (int band = 0; band < 15; band++)
                {
                    Assert.Equal(0f, weights[frame, band]);
                }
            }
        }

        [Fact]
        public void SplitPartsEndOnFrameBoundaries()
        {
            using (TestForm form = new TestForm())
            {
                List<VmdSkin> motion = form.Motion(new List<double[]> {
                    new double[3], new double[3], new double[3], new double[3], new double[3] }, -1, 1, false);
                // With 4, parts start at frames 0, 4 and 8; each part's text names its first and
                // last key frame, so the last part holds only frame 8 and its 3 keys.
                List<Form1.VmdSkinSplitData> absolute = form.SplitVmdSkin(motion, 4, true);
                Assert.Equal(3, absolute.Count);
                Assert.Equal("_0_2", absolute[0].FrameText);
                Assert.Equal("_4_6", absolute[1].FrameText);
                Assert.Equal("_8_8", absolute[2].FrameText);
                Assert.Equal(new[] { 6, 6, 3 }, absolute.ConvertAll(p => p.SplitSkinList.Count));
                Assert.Equal(4, absolute[1].SplitSkinList[0].FrameIndex);

                // With false the frames shift to start at 0 in each part (4 → 0, 6 → 2), while
                // motion[6] keeps frame 4, so the parts hold copies.
                List<Form1.VmdSkinSplitData> relative = form.SplitVmdSkin(motion, 4, false);
                Assert.Equal("_4_6", relative[1].FrameText);
                Assert.Equal(0, relative[1].SplitSkinList[0].FrameIndex);
                Assert.Equal(2, relative[1].SplitSkinList[5].FrameIndex);
                Assert.Equal(4, motion[6].FrameIndex);
            }
        }

        [Fact]
        public void RangeIsDefaultInAutoSwappedWhenReversedAndAmplitudeWithoutLogSpectrum()
        {
            string path = ToneThenSilence();
            using (TestForm form = new TestForm())
            {
                form.Open(path);
                Assert.True(form.ReadSettings());
                Assert.Equal(-30, form.RangeMin);
                Assert.Equal(10, form.RangeMax);

                form.Get<CheckBox>("chkAutoRange").Checked = false;
                form.Get<TextBox>("txtRangeMin").Text = "20";
                form.Get<TextBox>("txtRangeMax").Text = "-20";
                Assert.True(form.ReadSettings());
                // A manual minimum above the maximum is swapped.
                Assert.Equal(-20, form.RangeMin);
                Assert.Equal(20, form.RangeMax);

                form.Get<CheckBox>("chkLogSpectrum").Checked = false;
                Assert.True(form.ReadSettings());
                // Without the log spectrum, -20 and 20 become 10^(-20/20) = 0.1 and 10^(20/20) =
                // 10.
                Assert.Equal(0.1, form.RangeMin, 12);
                Assert.Equal(10, form.RangeMax, 12);
            }
        }

        [Fact]
        public void BandAxesAreGeometricToNyquistOrLinearFromZero()
        {
            using (TestForm form = new TestForm())
            {
                // The log axis ends at the Nyquist frequency 22050 and has a constant ratio equal
                // to its first value, so point k is 22050^((k+1)/15).
                double[] log = form.BandAxis(15, true);
                Assert.Equal(22050, log[14], 6);
                Assert.Equal(log[1] / log[0], log[14] / log[13], 9);
                Assert.Equal(log[0], log[1] / log[0], 9);

                double[] linear = form.BandAxis(15, false);
                Assert.Equal(0, linear[0]);
                // The linear axis steps by 22050 / 15 = 1470 from 0, ending at 14 × 1470 = 20580.
                Assert.Equal(1470, linear[1], 9);
                Assert.Equal(20580, linear[14], 9);
            }
        }

        [Fact]
        public void KeysAreSpacedBySkipAndWeightedInRangeOrReversed()
        {
            List<double[]> bands = new List<double[]> { new double[] { -40, -30, -10, 10, 20 }, new double[5] };
            using (TestForm form = new TestForm())
            {
                Assert.Equal(4410, form.MoveSize(2), 9);
                Assert.Equal(1470, form.MoveSize(0), 9);

                // Weights are (level − min) / (max − min) clamped to 0..1. With -30..10, -40 and
                // -30 give 0, -10 gives 0.5, and 10 and 20 give 1.
                List<VmdSkin> keys = form.Motion(bands, -30, 10, false);
                Assert.Equal(10, keys.Count);
                Assert.Equal(new[] { 0f, 0f, 0.5f, 1f, 1f }, keys.GetRange(0, 5).ConvertAll(k => k.Value));
                Assert.Equal("band5", keys[4].Name);
                Assert.Equal(2, keys[5].FrameIndex);

                // Reversed, each weight becomes 1 minus itself.
                List<VmdSkin> reversed = form.Motion(bands, -30, 10, true);
                Assert.Equal(new[] { 1f, 1f, 0.5f, 0f, 0f }, reversed.GetRange(0, 5).ConvertAll(k => k.Value));
            }
        }
    }
}
