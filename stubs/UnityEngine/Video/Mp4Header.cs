// Stand-in helper for UnityEngine.Video (engine): reads an MP4 file's own header ('moov' box) for the
// duration (mvhd), the video track's size (tkhd) and frame rate (mdhd + stts).
using System;
using System.IO;

namespace UnityEngine.Video
{
	internal sealed class Mp4Header
	{
		public double Length;
		public float FrameRate = 30f;
		public ulong FrameCount;
		public uint Width, Height;

		public static Mp4Header Read(string path)
		{
			byte[] moov = null;
			using (var fs = File.OpenRead(path))
			{
				long pos = 0, len = fs.Length;
				var head = new byte[16];
				while (pos + 8 <= len && moov == null)
				{
					fs.Position = pos;
					fs.ReadExactly(head, 0, 8);
					long size = U32(head, 0); int hdr = 8;
					if (size == 1) { fs.ReadExactly(head, 8, 8); size = (long)U64(head, 8); hdr = 16; }
					else if (size == 0) size = len - pos;
					if (size < hdr) break;
					if (Type(head, 4) == "moov") { moov = new byte[size - hdr]; fs.ReadExactly(moov, 0, moov.Length); }
					pos += size;
				}
			}
			if (moov == null) throw new InvalidDataException("no 'moov' box");
			var h = new Mp4Header();
			ulong vSamples = 0; double vDuration = 0;
			foreach (var (type, s, e) in Boxes(moov, 0, moov.Length))
			{
				if (type == "mvhd") { var (ts, d) = TimeAndDuration(moov, s); h.Length = ts > 0 ? d / (double)ts : 0; }
				if (type != "trak") continue;
				string handler = null; uint w = 0, hh = 0, mts = 0; ulong mdur = 0, samples = 0, ticks = 0;
				foreach (var (t2, s2, e2) in Boxes(moov, s, e))
				{
					if (t2 == "tkhd") { int o = s2 + (moov[s2] == 1 ? 84 : 72) + 4; w = U32(moov, o) >> 16; hh = U32(moov, o + 4) >> 16; }
					if (t2 != "mdia") continue;
					foreach (var (t3, s3, e3) in Boxes(moov, s2, e2))
					{
						if (t3 == "mdhd") (mts, mdur) = TimeAndDuration(moov, s3);
						if (t3 == "hdlr") handler = Type(moov, s3 + 8);
						if (t3 != "minf") continue;
						foreach (var (t4, s4, e4) in Boxes(moov, s3, e3))
							if (t4 == "stbl")
								foreach (var (t5, s5, e5) in Boxes(moov, s4, e4))
									if (t5 == "stts")
										for (uint i = 0, n = U32(moov, s5 + 4); i < n; i++)
										{
											uint count = U32(moov, s5 + 8 + (int)i * 8), delta = U32(moov, s5 + 12 + (int)i * 8);
											samples += count; ticks += (ulong)count * delta;
										}
					}
				}
				if (handler == "vide" && h.Width == 0)
				{
					h.Width = w; h.Height = hh; vSamples = samples;
					if (mts > 0 && ticks > 0) { vDuration = ticks / (double)mts; h.FrameRate = (float)(samples / vDuration); }
				}
			}
			h.FrameCount = vSamples > 0 ? vSamples : (ulong)Math.Round(h.Length * h.FrameRate);
			if (h.Length <= 0) h.Length = vDuration;
			return h;
		}

		static (uint, ulong) TimeAndDuration(byte[] b, int s) =>
			b[s] == 1 ? (U32(b, s + 20), U64(b, s + 24)) : (U32(b, s + 12), U32(b, s + 16));

		static System.Collections.Generic.IEnumerable<(string, int, int)> Boxes(byte[] b, int start, int end)
		{
			int p = start;
			while (p + 8 <= end)
			{
				long size = U32(b, p); int hdr = 8;
				if (size == 1) { size = (long)U64(b, p + 8); hdr = 16; }
				else if (size == 0) size = end - p;
				if (size < hdr || p + size > end) yield break;
				yield return (Type(b, p + 4), p + hdr, (int)(p + size));
				p += (int)size;
			}
		}

		static uint U32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
		static ulong U64(byte[] b, int o) => (ulong)U32(b, o) << 32 | U32(b, o + 4);
		static string Type(byte[] b, int o) => System.Text.Encoding.ASCII.GetString(b, o, 4);
	}
}
