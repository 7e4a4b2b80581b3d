/*
 * Builds small image files in memory so tests can copy them into backgrounds/. Png writes an RGBA
 * PNG of one colour and wraps each chunk with its length and CRC-32. Gif writes a GIF89a with a
 * 4-entry palette, optional control blocks and optional interlacing. It encodes pixel indices as
 * an LZW stream that stays at 3-bit codes.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UICustomizer.Tests
{
    /// <summary>Writes the small PNG and GIF files the tests put into backgrounds/.</summary>
    internal static class Images
    {
        /// <summary>A w x h PNG of one RGBA colour.</summary>
        public static byte[] Png(int w, int h, byte r, byte g, byte b, byte a)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < h; y++)
            {
                // Each scanline starts with filter type 0, followed by the raw pixels; a 4x2 image
                // gives 2 x (1 + 16) = 34 bytes before compression.
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) raw.Write(new[] { r, g, b, a }, 0, 4);
            }
            var z = new MemoryStream();
            // IDAT holds a zlib stream, not raw deflate; leaveOpen true keeps z usable after
            // disposing zs flushes it.
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            // Bit depth 8 and colour type 6 (RGBA), then compression, filter and interlace set to
            // 0.
            Chunk(png, "IHDR", Concat(BE(w), BE(h), new byte[] { 8, 6, 0, 0, 0 }));
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            // The CRC covers the type letters and the data but not the length field.
            byte[] td = Concat(type.Select(c => (byte)c).ToArray(), data);
            s.Write(BE(data.Length), 0, 4);
            s.Write(td, 0, td.Length);
            s.Write(BE((int)Crc(td)), 0, 4);
        }

        private static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                // Bitwise CRC-32 with the reflected polynomial used by PNG and zlib.
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }

        private static byte[] BE(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        private static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }

        public sealed class GifFrame
        {
            /// <summary>
            /// Transparent = -1 means no transparent index; Disposal goes into bits 2-4 of the
            /// control block's packed byte.
            /// </summary>
            public int Left, Top, W, H, DelayCs, Disposal, Transparent = -1;
            public byte[] Indices;          // row by row, top first
            public byte[] LocalPalette;     // 4 RGB entries, or null for the global one
            public bool Interlaced;
            public bool NoControl;
        }

        /// <summary>A GIF with a 4-colour global palette (12 bytes of RGB) and the given frames.</summary>
        public static byte[] Gif(int w, int h, byte[] palette, params GifFrame[] frames)
        {
            var s = new List<byte>();
            s.AddRange("GIF89a".Select(c => (byte)c));
            s.AddRange(LE(w)); s.AddRange(LE(h));
            // 0x81 sets the global colour table flag with size field 1, which means 2^(1+1) = 4
            // entries, so palette must be 12 bytes; then background index and aspect are 0.
            s.Add(0x81); s.Add(0); s.Add(0);
            s.AddRange(palette);
            foreach (var f in frames)
            {
                if (!f.NoControl)
                {
                    // Graphic control extension with block size 4; DelayCs is in hundredths of a
                    // second.
                    s.AddRange(new byte[] { 0x21, 0xF9, 4, (byte)((f.Disposal << 2) | (f.Transparent >= 0 ? 1 : 0)) });
                    s.AddRange(LE(f.DelayCs));
                    s.Add((byte)(f.Transparent >= 0 ? f.Transparent : 0));
                    s.Add(0);
                }
                s.Add(0x2C);
                s.AddRange(LE(f.Left)); s.AddRange(LE(f.Top)); s.AddRange(LE(f.W)); s.AddRange(LE(f.H));
                s.Add((byte)((f.LocalPalette != null ? 0x81 : 0) | (f.Interlaced ? 0x40 : 0)));
                if (f.LocalPalette != null) s.AddRange(f.LocalPalette);
                byte[] rows = f.Interlaced ? Interlace(f.Indices, f.W, f.H) : f.Indices;
                // Minimum code size 2 gives clear code 4, end code 5 and 3-bit codes, which
                // matches Lzw; indices must stay within 0 to 3.
                s.Add(2);
                byte[] lzw = Lzw(rows);
                // Data goes out in sub-blocks of at most 255 bytes, each led by its length; the
                // zero byte after them ends the image.
                for (int i = 0; i < lzw.Length; i += 255)
                {
                    int n = System.Math.Min(255, lzw.Length - i);
                    s.Add((byte)n);
                    s.AddRange(lzw.Skip(i).Take(n));
                }
                s.Add(0);
            }
            s.Add(0x3B);
            return s.ToArray();
        }

        /// <summary>
        /// Only the low 16 bits are written, so values above 65535 wrap.
        /// </summary>
        private static byte[] LE(int v) { return new[] { (byte)v, (byte)(v >> 8) }; }

        private static byte[] Interlace(byte[] src, int w, int h)
        {
            var rows = new List<byte>();
            // The four GIF interlace passes; for h = 5 the row order is 0, 4, 2, 1, 3.
            int[] start = { 0, 4, 2, 1 }, step = { 8, 8, 4, 2 };
            for (int p = 0; p < 4; p++)
                for (int y = start[p]; y < h; y += step[p]) rows.AddRange(src.Skip(y * w).Take(w));
            return rows.ToArray();
        }

        /// <summary>3-bit codes, with a clear code before every two literals so the code size never grows.</summary>
        private static byte[] Lzw(byte[] indices)
        {
            var codes = new List<int>();
            for (int i = 0; i < indices.Length; i++)
            {
                // After a clear, the first literal adds no table entry and the second adds entry
                // 6, so the next free code is 7 and the decoder never widens to 4 bits.
                if (i % 2 == 0) codes.Add(4);
                codes.Add(indices[i]);
            }
            codes.Add(5);
            var bytes = new List<byte>();
            int acc = 0, bits = 0;
            foreach (int c in codes)
            {
                // Codes are packed least significant bit first: codes 4 then 1 give acc = 4 | 1 <<
                // 3 = 12 with 6 bits pending.
                acc |= c << bits;
                bits += 3;
                while (bits >= 8) { bytes.Add((byte)acc); acc >>= 8; bits -= 8; }
            }
            // Any leftover bits go out as one last byte padded with zeros.
            if (bits > 0) bytes.Add((byte)acc);
            return bytes.ToArray();
        }
    }
}
