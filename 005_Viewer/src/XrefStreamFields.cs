/// <summary>
/// Keeps a PdfReader reference and three field widths, each starting at -1 and exposed through
/// read-only properties.
/// </summary>
class XrefStreamFields
{
	private PdfReader reader;
	private int firstFieldWidth = -1;
	private int secondFieldWidth = -1;
	private int thirdFieldWidth = -1;

	internal XrefStreamFields(PdfReader reader)
	{
		this.reader = reader;
	}

	internal int FirstFieldWidth
	{
		get
		{
			return this.firstFieldWidth;
		}
	}

	internal int SecondFieldWidth
	{
		get
		{
			return this.secondFieldWidth;
		}
	}

	internal int ThirdFieldWidth
	{
		get
		{
			return this.thirdFieldWidth;
		}
	}
}
