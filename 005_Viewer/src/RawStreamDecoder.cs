/// <summary>
/// Serves uncompressed entries straight from the buffer. Each ReadRaw call copies the next
/// EntrySize bytes at position into one reused row and advances position past them.
/// </summary>
class RawStreamDecoder : StreamFilter
{
	private byte[] row;

	private byte[] data;

	private int position;

	internal RawStreamDecoder(byte[] data, int offset, int entrySize, FilterParams firstParams, FilterParams secondParams) : base(entrySize, firstParams, secondParams, 0)
	{
		this.row = new byte[this.EntrySize];
		this.data = data;
		this.position = offset;
	}

	protected override byte[] ReadRaw()
	{
		System.Array.Copy(this.data, this.position, this.row, 0, this.row.Length);
		this.position = this.position + this.row.Length;
		return this.row;
	}
}
