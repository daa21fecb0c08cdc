// Stands in for the "Runtime AudioClip Loader" plug-in (Asset Store), of which the scripts call
// Manager.Load. It decodes the whole file into an AudioClip: .wav by hand (RIFF chunks; PCM 8/16/24/32-bit
// and IEEE float 32), .ogg with NVorbis, .mp3 with NLayer. The format is chosen by the file's extension.
using System;
using System.Collections.Generic;
using System.IO;
using NLayer;
using NVorbis;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
    public static class Manager
    {
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

        // Loads filePath into a new clip named after the file (without extension). With useCache a
        // file already loaded gives back the same clip. The file is always decoded whole, at once:
        // doStream and loadInBackground change nothing here.
        // Throws FileNotFoundException, NotSupportedException (unknown extension) or
        // InvalidDataException (a file the decoder cannot read).
        public static AudioClip Load(string filePath, bool doStream, bool loadInBackground, bool useCache)
        {
            string fullPath = Path.GetFullPath(filePath);
            AudioClip clip;
            if (useCache && cache.TryGetValue(fullPath, out clip) && clip != null)
            {
                return clip;
            }
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("Audio file not found: " + filePath, filePath);
            }

            float[] samples;
            int channels;
            int frequency;
            string extension = Path.GetExtension(fullPath).ToLowerInvariant();
            if (extension == ".wav")
            {
                samples = DecodeWav(File.ReadAllBytes(fullPath), out channels, out frequency);
            }
            else if (extension == ".ogg")
            {
                samples = DecodeOgg(fullPath, out channels, out frequency);
            }
            else if (extension == ".mp3")
            {
                samples = DecodeMp3(fullPath, out channels, out frequency);
            }
            else
            {
                throw new NotSupportedException("Unsupported audio format: " + filePath);
            }
            if (channels < 1 || frequency < 1)
            {
                throw new InvalidDataException("No audio in " + filePath);
            }

            clip = AudioClip.Create(Path.GetFileNameWithoutExtension(fullPath), samples.Length / channels, channels, frequency, false);
            clip.SetData(samples, 0);
            if (useCache)
            {
                cache[fullPath] = clip;
            }
            return clip;
        }

        // Interleaved samples in -1..1 from a RIFF/WAVE file.
        private static float[] DecodeWav(byte[] bytes, out int channels, out int frequency)
        {
            if (bytes.Length < 12 || ReadTag(bytes, 0) != "RIFF" || ReadTag(bytes, 8) != "WAVE")
            {
                throw new InvalidDataException("Not a RIFF/WAVE file.");
            }
            int format = -1;
            int blockAlign = 0;
            int bits = 0;
            channels = 0;
            frequency = 0;
            int dataStart = -1;
            int dataLength = 0;

            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = ReadTag(bytes, pos);
                long size = BitConverter.ToUInt32(bytes, pos + 4);
                int body = pos + 8;
                int available = (int)Math.Min(size, bytes.Length - body);
                if (id == "fmt ")
                {
                    if (available < 16)
                    {
                        throw new InvalidDataException("WAVE fmt chunk too short.");
                    }
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    blockAlign = BitConverter.ToUInt16(bytes, body + 12);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    if (format == 0xFFFE && available >= 26)
                    {
                        // WAVE_FORMAT_EXTENSIBLE: the real format is the start of the sub-format GUID.
                        format = BitConverter.ToUInt16(bytes, body + 24);
                    }
                }
                else if (id == "data")
                {
                    dataStart = body;
                    dataLength = available;
                }
                long next = body + size + (size & 1);
                if (next > bytes.Length)
                {
                    break;
                }
                pos = (int)next;
            }

            if (format < 0 || dataStart < 0)
            {
                throw new InvalidDataException("WAVE file without fmt or data chunk.");
            }
            if (channels < 1 || bits < 1)
            {
                throw new InvalidDataException("WAVE file with no channels or sample size.");
            }
            // Each sample sits in a container of blockAlign / channels bytes (at least bits / 8).
            int width = Math.Max((bits + 7) / 8, blockAlign / channels);
            bool pcm = format == 1 && width >= 1 && width <= 4;
            bool ieee = format == 3 && width == 4;
            if (!pcm && !ieee)
            {
                throw new InvalidDataException("Unsupported WAVE encoding: format " + format + ", " + bits + " bits.");
            }

            int frames = dataLength / (width * channels);
            float[] samples = new float[frames * channels];
            int p = dataStart;
            for (int i = 0; i < samples.Length; i++, p += width)
            {
                if (ieee)
                {
                    samples[i] = BitConverter.ToSingle(bytes, p);
                }
                else if (width == 1)
                {
                    samples[i] = (bytes[p] - 128) / 128f;
                }
                else
                {
                    // Little-endian signed integer, read as the top bytes of an int.
                    int value = 0;
                    for (int b = 0; b < width; b++)
                    {
                        value |= bytes[p + b] << (8 * (4 - width + b));
                    }
                    samples[i] = value / 2147483648f;
                }
            }
            return samples;
        }

        private static string ReadTag(byte[] bytes, int offset)
        {
            return System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
        }

        private static float[] DecodeOgg(string path, out int channels, out int frequency)
        {
            try
            {
                using (VorbisReader reader = new VorbisReader(path))
                {
                    channels = reader.Channels;
                    frequency = reader.SampleRate;
                    long expected = reader.TotalSamples * channels;
                    return ReadAll((buffer, offset, count) => reader.ReadSamples(buffer, offset, count), channels, expected);
                }
            }
            catch (ArgumentException e)
            {
                throw new InvalidDataException("Not a readable Ogg Vorbis file.", e);
            }
        }

        private static float[] DecodeMp3(string path, out int channels, out int frequency)
        {
            using (MpegFile reader = new MpegFile(path))
            {
                channels = reader.Channels;
                frequency = reader.SampleRate;
                long expected = reader.Length / sizeof(float);
                return ReadAll((buffer, offset, count) => reader.ReadSamples(buffer, offset, count), channels, expected);
            }
        }

        // Reads interleaved samples, whole frames at a time, until the reader gives nothing more;
        // expected (the length the decoder announces, may be wrong) sizes the buffer first.
        private static float[] ReadAll(Func<float[], int, int, int> read, int channels, long expected)
        {
            if (channels < 1)
            {
                throw new InvalidDataException("The decoder found no audio channels.");
            }
            float[] all = new float[Math.Clamp(expected, 4096, int.MaxValue / 2)];
            int length = 0;
            while (true)
            {
                int room = Math.Min(all.Length - length, 65536);
                room -= room % channels;
                if (room == 0)
                {
                    Array.Resize(ref all, all.Length * 2);
                    continue;
                }
                int count = read(all, length, room);
                if (count <= 0)
                {
                    break;
                }
                length += count;
            }
            Array.Resize(ref all, length);
            return all;
        }
    }
}
