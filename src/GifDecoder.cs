/*
 * Decodes a GIF byte array into a list of full-canvas RGBA snapshots, each with its delay. Decode
 * reads the header and global colour table, then walks the blocks in order. It remembers graphic
 * control settings until the next image uses them. For each image it undoes the previous frame's
 * disposal, LZW-decodes and deinterlaces the indices, and paints them onto one shared ARGB canvas.
 * It then copies that canvas into a new frame. The Reader helper returns -1 past the end instead
 * of throwing, so truncated input ends decoding quietly rather than failing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InscryptionUICustomizer
{
    // 单帧：已合成好全屏 RGBA 像素 + 延迟
    public class GifFrame
    {
        public Color32[] Pixels; // 长度 = Width * Height，行优先，自下而上（与 Texture2D.SetPixels32 一致）
        /// <summary>
        /// Milliseconds, taken as the GIF's centisecond delay times ten, or 100 when the file gives
        /// zero or no delay.
        /// </summary>
        public int DelayMs;
    }

    // 整个 GIF 的解码结果
    public class GifData
    {
        public int Width;
        public int Height;
        /// <summary>
        /// Each entry is a full composited copy of the canvas rather than just the changed
        /// rectangle, so any frame can be shown on its own.
        /// </summary>
        public List<GifFrame> Frames = new List<GifFrame>();
    }

    // 纯 C# GIF 解码器。处理：全局/局部颜色表、交织、透明色、帧合成(覆盖/保留/还原背景/还原上一帧)。
    public static class GifDecoder
    {
        private const int MaxFrames = 200;   // 上限，防止超大/长动画把内存撑爆
        private const int MaxDimension = 8192;

        /// <summary>
        /// Throws on a bad signature, out-of-range sizes, a missing colour table, an invalid LZW
        /// code size, or when no frame is produced; otherwise returns at least one frame.
        /// </summary>
        public static GifData Decode(byte[] data)
        {
            // 13 bytes is the 6-byte signature plus the 7-byte logical screen descriptor, the
            // minimum before any block.
            if (data == null || data.Length < 13) throw new Exception("GIF 数据为空");
            var r = new Reader(data);

            string sig = r.ReadAscii(6);
            if (sig != "GIF87a" && sig != "GIF89a") throw new Exception("不是有效的 GIF 文件");

            int screenW = r.ReadUInt16();
            int screenH = r.ReadUInt16();
            if (screenW <= 0 || screenH <= 0 || screenW > MaxDimension || screenH > MaxDimension) throw new Exception("GIF 尺寸无效: " + screenW + "x" + screenH);

            int flags = r.ReadByte();
            r.ReadByte(); // background color index
            r.ReadByte(); // pixel aspect ratio

            bool globalColorTable = (flags & 0x80) != 0;
            // The low three bits give the table size as a power of two, e.g. bits 5 give 1 << 6 =
            // 64 entries.
            int tableSize = 1 << ((flags & 0x07) + 1);

            int[] globalPalette = null;
            if (globalColorTable) globalPalette = ReadColorTable(r, tableSize);

            var result = new GifData();
            result.Width = screenW;
            result.Height = screenH;

            // Starts all zero, so areas no frame has painted stay fully transparent.
            var canvas = new int[screenW * screenH]; // ARGB 32-bit, 0 表示透明

            // 上一帧状态（用于 dispose method 2/3）
            int prevDisposal = 0;
            // The previous image's rectangle, which disposal 2 clears before the next image is
            // drawn.
            int prevLeft = 0, prevTop = 0, prevW = 0, prevH = 0;
            int[] prevSavedFull = null;

            // 图形控制扩展(GCE)状态
            int gceDisposal = 0;
            int gceDelayCs = 0;
            bool gceTransparent = false;
            int gceTransparentIdx = -1;

            // Blocks are read until the trailer or end of data; every branch advances Pos, so the
            // loop always terminates.
            while (r.Pos < data.Length)
            {
                int blockType = r.ReadByte();
                if (blockType < 0 || blockType == 0x3B) break; // EOF / trailer

                if (blockType == 0x21)
                {
                    // 扩展块
                    int label = r.ReadByte();
                    if (label < 0) break;
                    if (label == 0xF9)
                    {
                        int size = r.ReadByte();
                        if (size >= 4)
                        {
                            int packed = r.ReadByte();
                            // The delay, transparency and disposal read here apply only to the
                            // next image descriptor and are reset after it.
                            gceDelayCs = r.ReadUInt16();
                            gceTransparentIdx = r.ReadByte();
                            gceDisposal = (packed >> 2) & 0x07;
                            gceTransparent = (packed & 0x01) != 0;
                            for (int i = 4; i < size; i++) r.ReadByte(); // 跳过余下的块字节
                        }
                        // Consumes the zero-length terminator after the fixed fields, and skips
                        // any further sub-blocks.
                        SkipSubBlocks(r); // 块终结符（size 读取失败时也保证推进到下一个块）
                    }
                    else
                    {
                        SkipSubBlocks(r);
                    }
                }
                else if (blockType == 0x2C)
                {
                    // 图像描述符
                    // 处理上一帧的 dispose
                    if (prevDisposal == 2)
                    {
                        // Disposal 2 clears to transparent zero rather than a background colour,
                        // since the background index is read and discarded.
                        ClearRect(canvas, screenW, screenH, prevLeft, prevTop, prevW, prevH);
                    }
                    else if (prevDisposal == 3 && prevSavedFull != null)
                    {
                        // Disposal 3 restores the snapshot taken before the previous frame was
                        // painted, undoing that frame entirely.
                        Array.Copy(prevSavedFull, canvas, canvas.Length);
                    }

                    int left = r.ReadUInt16();
                    int top = r.ReadUInt16();
                    int w = r.ReadUInt16();
                    int h = r.ReadUInt16();
                    if (w > MaxDimension || h > MaxDimension) throw new Exception("GIF 帧尺寸无效: " + w + "x" + h);
                    int imgFlags = r.ReadByte();
                    bool interlace = (imgFlags & 0x40) != 0;

                    bool localPal = (imgFlags & 0x80) != 0;
                    int localTableSize = 1 << ((imgFlags & 0x07) + 1);
                    // A local table applies to this image only; the global palette stays in place
                    // for later images.
                    int[] palette = localPal ? ReadColorTable(r, localTableSize) : globalPalette;
                    if (palette == null) throw new Exception("GIF 缺少颜色表");

                    int lzwMinCodeSize = r.ReadByte();
                    byte[] lzwData = ReadSubBlocks(r);

                    // A zero-area image adds no frame and leaves the pending control settings and
                    // previous-disposal state untouched for the next image.
                    int pixelCount = w * h;
                    if (pixelCount > 0)
                    {
                        int[] savedFull = null;
                        // The snapshot must be taken before painting, so that the next image can
                        // roll the canvas back to this state.
                        if (gceDisposal == 3) savedFull = (int[])canvas.Clone();

                        var indices = new byte[pixelCount];
                        // If the stream ends early or holds an illegal code, the remaining indices
                        // stay 0 and draw with palette entry 0.
                        DecodeLzw(lzwData, lzwMinCodeSize, indices);

                        if (interlace) indices = Deinterlace(indices, w, h);

                        // An out-of-range transparent index is ignored rather than treated as an
                        // error.
                        bool hasTrans = gceTransparent && gceTransparentIdx >= 0 && gceTransparentIdx < palette.Length;
                        int[] effective = palette;
                        if (hasTrans)
                        {
                            // Cloned so that zeroing the transparent entry does not alter the
                            // shared global palette used by later frames.
                            effective = (int[])palette.Clone();
                            effective[gceTransparentIdx] = 0;
                        }

                        for (int y = 0; y < h; y++)
                        {
                            int cy = top + y;
                            if (cy < 0 || cy >= screenH) continue;
                            for (int x = 0; x < w; x++)
                            {
                                int cx = left + x;
                                // Pixels of a frame rectangle that extend past the logical screen
                                // are clipped, not wrapped.
                                if (cx < 0 || cx >= screenW) continue;
                                int idx = indices[y * w + x];
                                if (idx >= effective.Length) continue;
                                int c = effective[idx];
                                // Entries left zero by a truncated colour table are also skipped
                                // this way, so they show whatever was already on the canvas.
                                if (c == 0) continue; // 透明/无效索引：保持画布原色
                                canvas[cy * screenW + cx] = c;
                            }
                        }

                        var frame = new GifFrame();
                        frame.DelayMs = gceDelayCs > 0 ? gceDelayCs * 10 : 100;
                        frame.Pixels = new Color32[screenW * screenH];
                        for (int i = 0; i < canvas.Length; i++)
                        {
                            int c = canvas[i];
                            // Splits the packed ARGB int into Color32's r, g, b, a order; e.g.
                            // 0xFF102030 becomes (0x10, 0x20, 0x30, 0xFF). Rows are flipped, since
                            // the canvas starts at the top and a texture at the bottom.
                            frame.Pixels[(screenH - 1 - i / screenW) * screenW + i % screenW] = new Color32((byte)((c >> 16) & 0xFF), (byte)((c >> 8) & 0xFF), (byte)(c & 0xFF), (byte)((c >> 24) & 0xFF));
                        }
                        result.Frames.Add(frame);

                        prevDisposal = gceDisposal;
                        prevLeft = left; prevTop = top; prevW = w; prevH = h;
                        prevSavedFull = savedFull;

                        // Resetting here means a later image with no control extension gets no
                        // transparency, disposal 0 and the 100 ms default.
                        gceDisposal = 0; gceDelayCs = 0; gceTransparent = false; gceTransparentIdx = -1;

                        // This break leaves the block loop, so any further data is ignored once
                        // the cap is reached.
                        if (result.Frames.Count >= MaxFrames) break;
                    }
                }
                else
                {
                    // 未知块：不要把不可靠的 blockType 当长度减掉；这 1 字节已读过，直接继续避免乱跳
                    continue;
                }
            }

            if (result.Frames.Count == 0) throw new Exception("GIF 中没有可显示的帧");
            return result;
        }

        /// <summary>
        /// Packs each RGB triple as opaque ARGB; if the data runs out, the rest of the table stays
        /// 0, which the painter treats as transparent.
        /// </summary>
        private static int[] ReadColorTable(Reader r, int count)
        {
            var pal = new int[count];
            for (int i = 0; i < count; i++)
            {
                int red = r.ReadByte();
                int green = r.ReadByte();
                int blue = r.ReadByte();
                if (red < 0 || green < 0 || blue < 0) break;
                pal[i] = unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue;
            }
            return pal;
        }

        /// <summary>
        /// Concatenates the payloads of length-prefixed sub-blocks until a zero length, or until
        /// the data ends.
        /// </summary>
        private static byte[] ReadSubBlocks(Reader r)
        {
            var list = new List<byte>();
            while (true)
            {
                int size = r.ReadByte();
                if (size <= 0) break; // <=0 视为终结符（size<0 为 EOF）
                for (int i = 0; i < size; i++)
                {
                    int b = r.ReadByte();
                    if (b < 0) return list.ToArray(); // 截断：返回已读到的
                    list.Add((byte)b);
                }
            }
            return list.ToArray();
        }

        private static void SkipSubBlocks(Reader r)
        {
            while (true)
            {
                int size = r.ReadByte();
                if (size <= 0) break;
                r.Skip(size);
            }
        }

        /// <summary>
        /// Clips the rectangle to the screen, so a frame that overhangs the canvas is cleared only
        /// where it overlaps.
        /// </summary>
        private static void ClearRect(int[] canvas, int screenW, int screenH, int left, int top, int w, int h)
        {
            for (int y = 0; y < h; y++)
            {
                int cy = top + y;
                if (cy < 0 || cy >= screenH) continue;
                for (int x = 0; x < w; x++)
                {
                    int cx = left + x;
                    if (cx < 0 || cx >= screenW) continue;
                    canvas[cy * screenW + cx] = 0;
                }
            }
        }

        /// <summary>
        /// Interlaced rows are stored in four passes: every 8th row from 0, every 8th from 4, every
        /// 4th from 2, then every 2nd from 1. With h = 5, source rows 0..4 land at rows 0, 4, 2, 1,
        /// 3.
        /// </summary>
        private static byte[] Deinterlace(byte[] src, int w, int h)
        {
            var dst = new byte[src.Length];
            int srcRow = 0;
            int[] rowStart = { 0, 4, 2, 1 };
            int[] rowStep = { 8, 8, 4, 2 };
            for (int pass = 0; pass < 4; pass++)
            {
                int y = rowStart[pass];
                while (y < h)
                {
                    Array.Copy(src, srcRow * w, dst, y * w, w);
                    srcRow++;
                    y += rowStep[pass];
                }
            }
            return dst;
        }

        // 标准 GIF LZW 解码。低位优先打包，可变码长 3..12。
        private static void DecodeLzw(byte[] data, int minCodeSize, byte[] output)
        {
            // Capped at 11 because the first code width is one bit wider and codes never exceed 12
            // bits. Clear and end codes follow the literals; e.g. min size 8 gives clear 256, end
            // 257, first new entry 258 and 9-bit codes.
            if (minCodeSize < 2 || minCodeSize > 11) throw new Exception("GIF LZW 最小码长无效: " + minCodeSize);
            int clearCode = 1 << minCodeSize;
            int eoiCode = clearCode + 1;
            int codeSize = minCodeSize + 1;
            int nextCode = eoiCode + 1;

            var dict = new byte[4096][];
            // Only the single-byte literal entries are preset; entries from nextCode up are
            // rebuilt after each clear code, overwriting stale ones.
            for (int i = 0; i < clearCode; i++) dict[i] = new byte[] { (byte)i };

            int bitPos = 0;
            long totalBits = (long)data.Length * 8L;
            int oldCode = -1;
            int outPos = 0;

            // Stops once the image's index count is filled, so surplus codes in the stream are
            // never read.
            while (outPos < output.Length)
            {
                // Ends decoding when too few bits remain for a whole code rather than reading a
                // partial one.
                if (bitPos + codeSize > totalBits) break;
                int code = 0;
                for (int i = 0; i < codeSize; i++)
                {
                    int byteIndex = bitPos >> 3;
                    int bitOffset = bitPos & 7;
                    if (byteIndex >= data.Length) break;
                    int bit = (data[byteIndex] >> bitOffset) & 1;
                    code |= bit << i; // LSB first
                    bitPos++;
                }

                if (code == clearCode)
                {
                    codeSize = minCodeSize + 1;
                    nextCode = eoiCode + 1;
                    oldCode = -1;
                    continue;
                }
                if (code == eoiCode) break;

                byte[] entry;
                // Besides known entries, the only code accepted is the one about to be created,
                // the KwKwK case handled next.
                if (code >= 0 && code < nextCode && dict[code] != null)
                {
                    entry = dict[code];
                }
                else if (code == nextCode && oldCode >= 0 && dict[oldCode] != null)
                {
                    // KwKwK 情形
                    byte[] o = dict[oldCode];
                    entry = new byte[o.Length + 1];
                    Array.Copy(o, entry, o.Length);
                    entry[o.Length] = o[0];
                }
                else
                {
                    break; // 非法码
                }

                // 写出
                for (int i = 0; i < entry.Length && outPos < output.Length; i++)
                {
                    output[outPos++] = entry[i];
                }

                // 加字典项
                if (oldCode >= 0 && dict[oldCode] != null && nextCode < 4096)
                {
                    byte[] prev = dict[oldCode];
                    byte[] newEntry = new byte[prev.Length + 1];
                    Array.Copy(prev, newEntry, prev.Length);
                    newEntry[prev.Length] = entry[0];
                    dict[nextCode] = newEntry;
                    nextCode++;
                    // The code width grows when the next free code no longer fits, e.g. from 9 to
                    // 10 bits as nextCode reaches 512; at 12 bits the table simply stops growing.
                    if (nextCode == (1 << codeSize) && codeSize < 12) codeSize++;
                }
                oldCode = code;
            }
        }

        // 小读取/解码辅助类，统一处理字节级读取与越界
        private class Reader
        {
            private readonly byte[] data;
            public int Pos;

            public Reader(byte[] data)
            {
                this.data = data;
                Pos = 0;
            }

            /// <summary>
            /// Returns -1 instead of throwing at the end of data; callers treat a negative value as
            /// end of input.
            /// </summary>
            public int ReadByte()
            {
                if (Pos >= data.Length) return -1;
                return data[Pos++];
            }

            public int ReadUInt16()
            {
                int lo = ReadByte();
                int hi = ReadByte();
                if (lo < 0) lo = 0;
                if (hi < 0) hi = 0;
                // Missing bytes count as zero, so a truncated value still yields a little-endian
                // number.
                return lo | (hi << 8);
            }

            public string ReadAscii(int count)
            {
                var chars = new char[count];
                for (int i = 0; i < count; i++)
                {
                    int b = ReadByte();
                    if (b < 0) b = 0;
                    // Missing bytes become NUL characters, so a short header fails the signature
                    // comparison.
                    chars[i] = (char)b;
                }
                return new string(chars);
            }

            public void Skip(int count)
            {
                Pos += count;
                // Clamped so that a length larger than the remaining data leaves Pos exactly at
                // the end, which ends the block loop.
                if (Pos > data.Length) Pos = data.Length;
            }
        }
    }
}
