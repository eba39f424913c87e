/// <summary>
/// Output buffer with a fixed size of 65536 bytes; HuffmanEncoder writes into this type.
/// </summary>
internal class LargeOutputBuffer : OutputBuffer
{
    internal LargeOutputBuffer()
        : base(65536)
    {
    }
}
