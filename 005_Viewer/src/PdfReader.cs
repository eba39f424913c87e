/*
 * Holds the object table of a PDF file and follows its cross-reference chain. FindStartXref scans
 * the end of the file for the startxref offset. ReadCrossReferenceAt and LoadCrossReference then
 * visit each section through the previous links, and xrefOffsets keeps any offset from being read
 * twice. Objects, trailer, root, catalog and info are stored first-wins, so the first section read
 * keeps its values. EnsureObjectTable must size objects before StoreObject or StoreValue index
 * into it.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

/** Reads the object structure of a PDF document. */
internal partial class PdfReader
{
	private PdfSource source;
	private PdfObject[] objects = null;
	private XrefEntryList xrefEntries = new XrefEntryList();
	private int currentByte = 0;
	private int startXrefPosition = 0;
	private PdfDictionary trailer = null;
	private PdfObjectReference rootReference = null;
	private PdfDictionary catalog = null;
	private PdfDictionary info = null;
	private int majorVersion = 0;
	private int minorVersion = 0;
	private int objectLimit = int.MaxValue;
	/// <summary>
	/// Offsets already visited; checked before following a link so a looping chain ends.
	/// </summary>
	private ArrayList xrefOffsets = new ArrayList();

	internal PdfReader(PdfSource source)
	{
		this.source = source;
	}

	internal int ObjectCount
	{
		get
		{
			return objects.Length;
		}
	}

	internal PdfObjectReference RootReference
	{
		get
		{
			return rootReference;
		}
	}

	internal PdfDictionary Catalog
	{
		get
		{
			return catalog;
		}
	}

	internal void SetTrailer(PdfDictionary dictionary)
	{
		if (trailer == null)
			trailer = dictionary;
	}

	internal void SetRootReference(PdfObjectReference reference)
	{
		if (rootReference == null)
			rootReference = reference;
	}

	internal void SetCatalog(PdfDictionary dictionary)
	{
		if (catalog == null)
			catalog = dictionary;
	}

	internal void SetInfo(PdfDictionary dictionary)
	{
		if (info == null)
			info = dictionary;
	}

	private void ReadCrossReferenceAt(PdfParseContext context, Stream stream, int offset)
	{
		xrefOffsets.Add(offset);
		stream.Seek(offset, SeekOrigin.Begin);
		currentByte = stream.ReadByte();
		SkipWhitespace(stream);
		// A leading digit means an object header, so the section is a cross-reference stream.
		// Anything else is loaded as a classic table.
		if (currentByte < '0' || currentByte > '9')
			LoadCrossReferenceTable(stream, context);
		else
			LoadCrossReference(stream, context);
	}

	internal void LoadCrossReference(Stream stream, PdfParseContext context)
	{
		XrefStreamReader reader = new XrefStreamReader(this);
		int previous = reader.ReadXrefStream(stream, context);
		// The stream offset the reader reports is followed before the previous link, so its
		// entries win over older sections.
		if (reader.XrefStreamOffset > 0 && !xrefOffsets.Contains(reader.XrefStreamOffset))
			ReadCrossReferenceAt(context, stream, reader.XrefStreamOffset);
		if (previous > 0 && !xrefOffsets.Contains(previous))
			ReadCrossReferenceAt(context, stream, previous);
	}

	internal void StoreObject(XrefEntry entry, int objectNumber)
	{
		// First-wins: an object already filled by a newer section is not replaced.
		if (objects[objectNumber] == null)
		{
			objects[objectNumber] = entry;
			xrefEntries.Add(entry);
		}
	}

	internal void StoreValue(PdfValue value, int objectNumber)
	{
		if (objects[objectNumber] == null)
			objects[objectNumber] = value;
	}

	/** Locates the offset given after the last startxref keyword of the file. */
	private int FindStartXref(Stream stream)
	{
		// Only the last 1024 bytes, or the whole file if it is shorter, are searched.
		int length = 1024;
		if (length > stream.Length)
			length = (int)stream.Length;
		stream.Seek(-length, SeekOrigin.End);
		byte[] buffer = new byte[length];
		stream.Read(buffer, 0, length);

		int index = length - 1;
		// Scans backwards for %%EOF. The loop stops at 10 so that index - 8 stays inside the
		// buffer in the next scan.
		while ((buffer[index - 4] != '%' || buffer[index - 3] != '%' || buffer[index - 2] != 'E'
			|| buffer[index - 1] != 'O' || buffer[index] != 'F') && index > 10)
			index--;
		if (index == 10)
			throw new Exception("Invalid PDF File. Cross-reference table not found.");

		index -= 4;
		while ((buffer[index - 8] != 's' || buffer[index - 7] != 't' || buffer[index - 6] != 'a'
			|| buffer[index - 5] != 'r' || buffer[index - 4] != 't' || buffer[index - 3] != 'x'
			|| buffer[index - 2] != 'r' || buffer[index - 1] != 'e' || buffer[index] != 'f') && index > 10)
			index--;
		if (index == 10)
			throw new Exception("Invalid PDF File. Cross-reference table not found.");

		// Steps past the 'f', skips bytes up to 32, then reads the digits of the offset.
		index++;
		while (buffer[index] <= 32)
			index++;
		int start = index;
		// After the read the position is at the end of the file, so this maps a buffer index to a
		// file offset; a 5000-byte file with start 1000 gives 4976.
		startXrefPosition = (int)stream.Position - length + start;
		while (buffer[index] >= '0' && buffer[index] <= '9')
			index++;

		int offset = int.Parse(Encoding.ASCII.GetString(buffer, start, index - start));
		xrefOffsets.Add(offset);
		return offset;
	}

	internal void EnsureObjectTable(int objectNumber)
	{
		if (objects == null)
		{
			// Sized objectNumber + 1 so that number is a valid index.
			objects = new PdfObject[objectNumber + 1];
			xrefEntries.EnsureCapacity(objects.Length);
		}
		else if (objectNumber >= objects.Length)
		{
			PdfObject[] grown = new PdfObject[objectNumber + 1];
			objects.CopyTo(grown, 0);
			objects = grown;
			xrefEntries.EnsureCapacity(grown.Length);
		}
	}

	private void SkipWhitespace(Stream stream)
	{
		// Also stops at -1, the end of the stream.
		while (currentByte > 0 && currentByte <= 32)
			currentByte = stream.ReadByte();
	}

	public PdfObject this[int objectNumber]
	{
		get
		{
			// A number past the table returns null instead of throwing.
			if (objectNumber < objects.Length)
				return objects[objectNumber];
			return null;
		}
	}

	internal void SetObject(int objectNumber, PdfObject value)
	{
		objects[objectNumber] = value;
	}

	internal PdfSource Source
	{
		get
		{
			return source;
		}
	}

	internal int MajorVersion
	{
		get
		{
			return majorVersion;
		}
	}

	internal int MinorVersion
	{
		get
		{
			return minorVersion;
		}
	}

	internal int ObjectLimit
	{
		get
		{
			return objectLimit;
		}
	}
}
