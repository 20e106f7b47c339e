/*
 * Gives each test a path in its own new temporary folder and writes 16-bit PCM WAV files from
 * interleaved short samples through NAudio.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace VMDSpectrum.Tests
{
    /// <summary>Temporary files for the tests, and WAV files written by NAudio.</summary>
    static class TestFiles
    {
        public static string NewPath(string extension)
        {
            // A new GUID folder per call keeps each path apart, so the file can always be named
            // sound plus the extension.
            string dir = Path.Combine(Path.GetTempPath(), "vmdspectrum-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "sound" + extension);
        }

        /// <summary>Interleaved samples, channels at a time.</summary>
        public static string WriteWav(short[] samples, int channels, int rate = 44100)
        {
            string path = NewPath(".wav");
            using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(rate, 16, channels)))
            {
                // The count is in shorts, not frames: with 2 channels, 4 shorts make 2 frames.
                writer.WriteSamples(samples, 0, samples.Length);
            }
            return path;
        }
    }
}
