/// <summary>
/// A parse context over a slice of a source, given by offset and length. It reports IsFixed as true
/// and shares one static Rc4Cipher across all instances.
/// </summary>
internal class FixedSegment : PdfParseContext
{
	private int offset;
	private int length;
	private byte[] data = null;

	internal FixedSegment(PdfSource source, int offset, int length)
		: base(source)
	{
		this.offset = offset;
		this.length = length;
	}

	internal override bool IsFixed
	{
		get
		{
			return true;
		}
	}

	private static Rc4Cipher cipher = new Rc4Cipher();
}
