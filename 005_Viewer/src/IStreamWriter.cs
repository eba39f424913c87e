/// <summary>
/// Contract for writing bytes at a settable position, with flushing and a read-only long _Deleted.
/// </summary>
internal interface IStreamWriter
{
    void Flush();
    void Seek(int position);
    void Write(byte[] data);
    void WriteRange(byte[] data, int offset, int length);
    long _Deleted { get; }
}
