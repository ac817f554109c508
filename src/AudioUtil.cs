/*
 * Packs recorded voice-over samples for sending over the network and unpacks them again: samples
 * in -1..1 become 16-bit little-endian PCM, compressed with GZip. Encode and Decode run on a worker
 * thread and call back from there. Play puts mono 44.1 kHz samples into a new clip and plays it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using UnityEngine;

public static class AudioUtil
{
    private const int FREQUENCY = 44100;

    public static void Encode(float[] samples, Action<byte[]> callback)
    {
        Task.Run(() => callback(Encode(samples)));
    }

    public static void Decode(byte[] data, Action<float[]> callback)
    {
        Task.Run(() => callback(Decode(data)));
    }

    public static void Play(AudioSource audioSource, float[] samples)
    {
        AudioClip clip = AudioClip.Create("voice-over", samples.Length, 1, FREQUENCY, false);
        clip.SetData(samples, 0);
        audioSource.clip = clip;
        audioSource.Play();
    }

    private static byte[] Encode(float[] samples)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionLevel.Optimal))
            using (BinaryWriter writer = new BinaryWriter(gzip))
            {
                foreach (float sample in samples)
                {
                    writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                }
            }

            return output.ToArray();
        }
    }

    private static float[] Decode(byte[] data)
    {
        using (MemoryStream pcm = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                gzip.CopyTo(pcm);
            }

            byte[] bytes = pcm.ToArray();
            float[] samples = new float[bytes.Length / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = BitConverter.ToInt16(bytes, i * 2) / (float)short.MaxValue;
            }

            return samples;
        }
    }
}
