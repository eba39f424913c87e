/*
 * Collects output bytes in a fixed array together with a bit accumulator. WriteBits packs values
 * starting from the low bits and spills two bytes whenever 16 bits are pending. FlushBits pads to
 * a byte boundary. WriteShort writes little-endian and WriteShortMsb big-endian. ReadBytes drains
 * bytes from start toward end and rewinds both to 0 once everything is drained. The array never
 * grows.
 */
using System;

internal class OutputBuffer
{
    protected byte[] buffer;
    private int start;
    private int end;
    private uint bits;
    private int bitCount;

    internal OutputBuffer()
        : this(4096)
    {
    }

    internal OutputBuffer(int bufferSize)
    {
        buffer = new byte[bufferSize];
    }

    internal void Reset()
    {
        start = end = bitCount = 0;
        bits = 0;
    }

    internal void WriteShort(int value)
    {
        buffer[end++] = (byte)value;
        buffer[end++] = (byte)(value >> 8);
    }

    internal void WriteBytes(byte[] block, int offset, int length)
    {
        Array.Copy(block, offset, buffer, end, length);
        end += length;
    }

    internal int BitCount
    {
        get
        {
            return bitCount;
        }
    }

    internal void FlushBits()
    {
        if (bitCount > 0)
        {
            // Writes one or two bytes depending on how many bits are pending. For example, 10
            // pending bits write two bytes.
            buffer[end++] = (byte)bits;
            if (bitCount > 8)
            {
                buffer[end++] = (byte)(bits >> 8);
            }
        }
        bits = 0;
        bitCount = 0;
    }

    internal void WriteBits(int value, int count)
    {
        // The value is not masked and must fit in count bits. Between calls fewer than 16 bits are
        // pending, so up to 16 more fit in the accumulator.
        bits |= (uint)(value << bitCount);
        bitCount += count;
        if (bitCount >= 16)
        {
            buffer[end++] = (byte)bits;
            buffer[end++] = (byte)(bits >> 8);
            bits >>= 16;
            bitCount -= 16;
        }
    }

    internal void WriteShortMsb(int value)
    {
        buffer[end++] = (byte)(value >> 8);
        buffer[end++] = (byte)value;
    }

    internal bool IsFlushed
    {
        get
        {
            return end == 0;
        }
    }

    internal int ReadBytes(byte[] output, int offset, int length)
    {
        // Moves at most one complete pending byte into the buffer. Any remaining partial bits stay
        // pending.
        if (bitCount >= 8)
        {
            buffer[end++] = (byte)bits;
            bits >>= 8;
            bitCount -= 8;
        }

        // A request of at least the available amount returns everything and rewinds, which makes
        // IsFlushed true.
        if (length > end - start)
        {
            length = end - start;
            Array.Copy(buffer, start, output, offset, length);
            start = 0;
            end = 0;
        }
        else
        {
            Array.Copy(buffer, start, output, offset, length);
            start += length;
        }
        return length;
    }
}
