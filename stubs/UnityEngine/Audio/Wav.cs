// Stand-in helper for the engine's WAV import (engine): reads a RIFF/WAVE file (PCM 8/16/24/32-bit or 32-bit
// float, any channel count) into an AudioClip with its real samples, and writes a clip as 16-bit PCM.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class WavFile
	{
		public static AudioClip Read(string path) => Read(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));

		public static AudioClip Read(byte[] bytes, string name = "")
		{
			if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
				throw new InvalidDataException("not a RIFF/WAVE file");
			int format = 0, channels = 0, rate = 0, bits = 0, p = 12;
			while (p + 8 <= bytes.Length)
			{
				string id = Encoding.ASCII.GetString(bytes, p, 4);
				int size = BitConverter.ToInt32(bytes, p + 4), body = p + 8;
				if (size < 0 || body + size > bytes.Length) size = bytes.Length - body; // streamed writers leave sizes open
				if (id == "fmt ")
				{
					format = BitConverter.ToUInt16(bytes, body); channels = BitConverter.ToUInt16(bytes, body + 2);
					rate = BitConverter.ToInt32(bytes, body + 4); bits = BitConverter.ToUInt16(bytes, body + 14);
					if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(bytes, body + 24);
				}
				else if (id == "data")
				{
					if (channels == 0) throw new InvalidDataException("WAV 'data' before 'fmt '");
					if (!(format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32) || format == 3 && bits == 32))
						throw new InvalidDataException($"unsupported WAV format {format}, {bits} bits");
					int width = bits / 8, count = size / width;
					var data = new float[count - count % channels];
					for (int i = 0, o = body; i < data.Length; i++, o += width)
						data[i] = bits switch
						{
							8 => (bytes[o] - 128) / 128f,
							16 => BitConverter.ToInt16(bytes, o) / 32768f,
							24 => (bytes[o] | bytes[o + 1] << 8 | (sbyte)bytes[o + 2] << 16) / 8388608f,
							_ => format == 3 ? BitConverter.ToSingle(bytes, o) : BitConverter.ToInt32(bytes, o) / 2147483648f,
						};
					var clip = AudioClip.Create(name, Math.Max(1, data.Length / channels), channels, rate, false);
					clip.SetData(data, 0);
					return clip;
				}
				p = body + size + (size & 1);
			}
			throw new InvalidDataException("WAV without 'fmt ' and 'data'");
		}

		public static byte[] ToBytes(AudioClip clip)
		{
			var data = new float[clip.samples * clip.channels];
			clip.GetData(data, 0);
			using var ms = new MemoryStream();
			using var w = new BinaryWriter(ms);
			w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + data.Length * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			w.Write(16); w.Write((short)1); w.Write((short)clip.channels); w.Write(clip.frequency);
			w.Write(clip.frequency * clip.channels * 2); w.Write((short)(clip.channels * 2)); w.Write((short)16);
			w.Write(Encoding.ASCII.GetBytes("data")); w.Write(data.Length * 2);
			foreach (float f in data) w.Write((short)Math.Round(Math.Clamp(f, -1f, 1f) * 32767f));
			w.Flush();
			return ms.ToArray();
		}

		public static void Write(AudioClip clip, string path) => File.WriteAllBytes(path, ToBytes(clip));
	}
}
