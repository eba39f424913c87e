/// <summary>
/// Seekable, writable stream contract; Seek takes an int while Length is a long.
/// </summary>
internal interface INativeStream
{
	long Length { get; }
	void Close();
	void Seek(int position);
	void Write(byte[] data);
	void WriteRange(byte[] data, int offset, int count);
}
