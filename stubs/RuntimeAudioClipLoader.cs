// Stands in for the "Runtime AudioClip Loader" plug-in (Asset Store), of which the scripts call
// Manager.Load. It decodes the whole file into an AudioClip, by its extension: .wav by hand (PCM 8/16/24/32-bit
// and IEEE float 32), .ogg with NVorbis, .mp3 with NLayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
    public static class Manager
    {
        // The file is decoded whole, at once: doStream, loadInBackground and useCache change nothing here.
        public static AudioClip Load(string filePath, bool doStream, bool loadInBackground, bool useCache)
        {
            int channels, frequency;
            float[] samples;
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".wav":
                    samples = DecodeWav(File.ReadAllBytes(filePath), out channels, out frequency);
                    break;
                case ".ogg":
                    using (VorbisReader ogg = new VorbisReader(filePath))
                    {
                        channels = ogg.Channels;
                        frequency = ogg.SampleRate;
                        samples = ReadAll(ogg.ReadSamples);
                    }
                    break;
                case ".mp3":
                    using (MpegFile mp3 = new MpegFile(filePath))
                    {
                        channels = mp3.Channels;
                        frequency = mp3.SampleRate;
                        samples = ReadAll(mp3.ReadSamples);
                    }
                    break;
                default:
                    throw new NotSupportedException("Unsupported audio format: " + filePath);
            }
            AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(filePath), samples.Length / channels, channels, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }

        // Interleaved samples in -1..1 from the fmt and data chunks of a RIFF/WAVE file.
        static float[] DecodeWav(byte[] bytes, out int channels, out int frequency)
        {
            if (Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("Not a RIFF/WAVE file.");
            }
            int format = 0, bits = 0, data = 0, length = 0;
            channels = frequency = 0;
            for (int pos = 12; pos + 8 <= bytes.Length; pos += 8 + length + (length & 1))
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                length = (int)Math.Min(BitConverter.ToUInt32(bytes, pos + 4), (uint)(bytes.Length - pos - 8));
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(bytes, pos + 8);
                    channels = BitConverter.ToUInt16(bytes, pos + 10);
                    frequency = BitConverter.ToInt32(bytes, pos + 12);
                    bits = BitConverter.ToUInt16(bytes, pos + 22);
                    if (format == 0xFFFE)
                    {
                        format = BitConverter.ToUInt16(bytes, pos + 32); // WAVE_FORMAT_EXTENSIBLE: the sub-format
                    }
                }
                else if (id == "data")
                {
                    data = pos + 8;
                    break;
                }
            }
            int width = bits / 8;
            if (data == 0 || channels < 1 || !(format == 1 && width >= 1 && width <= 4 || format == 3 && width == 4))
            {
                throw new InvalidDataException("Unsupported WAVE file.");
            }
            float[] samples = new float[length / width / channels * channels];
            for (int i = 0, p = data; i < samples.Length; i++, p += width)
            {
                if (format == 3)
                {
                    samples[i] = BitConverter.ToSingle(bytes, p);
                }
                else if (width == 1)
                {
                    samples[i] = (bytes[p] - 128) / 128f;
                }
                else
                {
                    int value = 0;
                    for (int b = 0; b < width; b++)
                    {
                        value |= bytes[p + b] << (8 * (4 - width + b)); // the top bytes of an int
                    }
                    samples[i] = value / 2147483648f;
                }
            }
            return samples;
        }

        static float[] ReadAll(Func<float[], int, int, int> read)
        {
            List<float> all = new List<float>();
            float[] buffer = new float[16384];
            for (int count; (count = read(buffer, 0, buffer.Length)) > 0;)
            {
                all.AddRange(new ArraySegment<float>(buffer, 0, count));
            }
            return all.ToArray();
        }
    }
}
