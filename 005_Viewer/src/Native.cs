// P/Invoke callers of the PDFium engine (NuGet bblanchon.PDFium.Linux) and the device context.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// The target of a render call: a GDI+ Graphics (GCHandle), its resolution, size and offset.
/// NativeHelpers.GetDeviceCaps(dc, n) answers the indexes 8/10 (size), 88/90 (dpi), 110/111, 112/113.
/// </summary>
internal struct DeviceContext
{
	/// <summary>
	/// GCHandle to the Graphics, stored as an IntPtr so the struct holds only IntPtr and int fields
	/// and can be passed as DeviceContext*. It is zero after Release.
	/// </summary>
	internal IntPtr GraphicsHandle;
	internal int DpiX;
	internal int DpiY;
	internal int Width;
	internal int Height;
	/// <summary>
	/// Create leaves OffsetX and OffsetY at 0, so they change only if assigned elsewhere.
	/// GetDeviceCaps returns them for 112/113 and adds each twice to the size for 110/111.
	/// </summary>
	internal int OffsetX;
	internal int OffsetY;

	/// <summary>
	/// Allocates a normal GCHandle that keeps the Graphics reachable until Release frees it, so
	/// every Create needs exactly one Release. The DPI casts truncate: 96.0 gives 96 and 119.9
	/// gives 119.
	/// </summary>
	internal static DeviceContext Create(Graphics graphics, int width, int height)
	{
		DeviceContext dc = new DeviceContext();
		dc.GraphicsHandle = GCHandle.ToIntPtr(GCHandle.Alloc(graphics));
		dc.DpiX = (int)graphics.DpiX;
		dc.DpiY = (int)graphics.DpiY;
		dc.Width = width;
		dc.Height = height;
		return dc;
	}

	internal Graphics Graphics
	{
		// GCHandle.FromIntPtr throws on a zero handle, so reading Graphics after Release fails
		// instead of returning null.
		get { return (Graphics)GCHandle.FromIntPtr(GraphicsHandle).Target; }
	}

	/// <summary>
	/// The zero check and reset make a second call a no-op on the same value. DeviceContext is a
	/// struct, though, so copies made before Release keep the old handle value.
	/// </summary>
	internal void Release()
	{
		if (GraphicsHandle != IntPtr.Zero)
			GCHandle.FromIntPtr(GraphicsHandle).Free();
		GraphicsHandle = IntPtr.Zero;
	}
}

/// <summary>Raw PDFium entry points; every call is made under Backend.Sync (PDFium is single threaded).</summary>
internal static unsafe class Pdfium
{
	/// <summary>
	/// Bare library name; the runtime's native loader adds the platform prefix and suffix when
	/// probing.
	/// </summary>
	const string Lib = "pdfium";
	[DllImport(Lib)] internal static extern void FPDF_InitLibrary();
	[DllImport(Lib)] internal static extern void* FPDF_LoadMemDocument(byte* data, int size, [MarshalAs(UnmanagedType.LPStr)] string password);
	/// <summary>
	/// Read only after a failed load. UIntPtr matches the native unsigned long, which is 64 bits on
	/// 64-bit Linux.
	/// </summary>
	[DllImport(Lib)] internal static extern UIntPtr FPDF_GetLastError();
	[DllImport(Lib)] internal static extern void FPDF_CloseDocument(void* doc);
	[DllImport(Lib)] internal static extern int FPDF_GetPageCount(void* doc);
	/// <summary>
	/// Writes the width to size[0] and the height to size[1], in points.
	/// </summary>
	[DllImport(Lib)] internal static extern int FPDF_GetPageSizeByIndexF(void* doc, int index, float* size);
	[DllImport(Lib)] internal static extern void* FPDF_LoadPage(void* doc, int index);
	[DllImport(Lib)] internal static extern void FPDF_ClosePage(void* page);
	[DllImport(Lib)] internal static extern float FPDF_GetPageWidthF(void* page);
	[DllImport(Lib)] internal static extern float FPDF_GetPageHeightF(void* page);
	[DllImport(Lib)] internal static extern UIntPtr FPDF_GetDocPermissions(void* doc);
	[DllImport(Lib)] internal static extern int FPDFDoc_GetPageMode(void* doc);
	[DllImport(Lib)] internal static extern void* FPDFBookmark_GetFirstChild(void* doc, void* bookmark);
	[DllImport(Lib)] internal static extern void* FPDFBookmark_GetNextSibling(void* doc, void* bookmark);
	/// <summary>
	/// A null buffer or a too-small length only returns the needed byte count, which includes the
	/// UTF-16 terminator.
	/// </summary>
	[DllImport(Lib)] internal static extern UIntPtr FPDFBookmark_GetTitle(void* bookmark, void* buffer, UIntPtr length);
	[DllImport(Lib)] internal static extern void* FPDFBookmark_GetDest(void* doc, void* bookmark);
	[DllImport(Lib)] internal static extern void* FPDFBookmark_GetAction(void* bookmark);
	[DllImport(Lib)] internal static extern UIntPtr FPDFAction_GetType(void* action);
	[DllImport(Lib)] internal static extern void* FPDFAction_GetDest(void* doc, void* action);
	[DllImport(Lib)] internal static extern UIntPtr FPDFAction_GetFilePath(void* action, void* buffer, UIntPtr length);
	[DllImport(Lib)] internal static extern UIntPtr FPDFAction_GetURIPath(void* doc, void* action, void* buffer, UIntPtr length);
	[DllImport(Lib)] internal static extern int FPDFDest_GetDestPageIndex(void* doc, void* dest);
	[DllImport(Lib)] internal static extern void* FPDFText_LoadPage(void* page);
	[DllImport(Lib)] internal static extern void FPDFText_ClosePage(void* text);
	[DllImport(Lib)] internal static extern int FPDFText_CountChars(void* text);
	/// <summary>
	/// Writes count characters plus a terminator, so the result buffer must hold count + 1 ushorts.
	/// </summary>
	[DllImport(Lib)] internal static extern int FPDFText_GetText(void* text, int start, int count, ushort* result);
	/// <summary>
	/// The out order is left, right, bottom, top, unlike GetRect's left, top, right, bottom.
	/// GetCharBox maps them by name.
	/// </summary>
	[DllImport(Lib)] internal static extern int FPDFText_GetCharBox(void* text, int index, double* left, double* right, double* bottom, double* top);
	[DllImport(Lib)] internal static extern int FPDFText_GetCharIndexAtPos(void* text, double x, double y, double xTolerance, double yTolerance);
	[DllImport(Lib)] internal static extern int FPDFText_CountRects(void* text, int start, int count);
	[DllImport(Lib)] internal static extern int FPDFText_GetRect(void* text, int index, double* left, double* top, double* right, double* bottom);
	/// <summary>
	/// With alpha 0 each pixel is 4 bytes with an unused fourth byte, which matches
	/// PixelFormat.Format32bppRgb in RenderPage.
	/// </summary>
	[DllImport(Lib)] internal static extern void* FPDFBitmap_Create(int width, int height, int alpha);
	[DllImport(Lib)] internal static extern int FPDFBitmap_FillRect(void* bitmap, int left, int top, int width, int height, uint color);
	[DllImport(Lib)] internal static extern void* FPDFBitmap_GetBuffer(void* bitmap);
	[DllImport(Lib)] internal static extern int FPDFBitmap_GetStride(void* bitmap);
	[DllImport(Lib)] internal static extern void FPDFBitmap_Destroy(void* bitmap);
	/// <summary>
	/// rotate counts quarter turns clockwise (0 to 3).
	/// </summary>
	[DllImport(Lib)] internal static extern void FPDF_RenderPageBitmap(void* bitmap, void* page, int x, int y, int width, int height, int rotate, int flags);

	/// <summary>Starts the engine; the assembly's dllmap picks the copy for the running CPU (x64/, arm64/).</summary>
	internal static void Load()
	{
		// Must run before any other engine call. Backend.Init makes sure it runs once.
		FPDF_InitLibrary();
	}
}

/// <summary>Document-level engine calls.</summary>
internal static unsafe class Backend
{
	/// <summary>
	/// The single lock for every engine call in Backend, NativeMethods and NativeHelpers, so calls
	/// from different threads never overlap.
	/// </summary>
	internal static readonly object Sync = new object();
	private static bool loaded;

	internal static void Init()
	{
		// The check and the set happen under the same lock, so concurrent first callers start the
		// engine only once.
		lock (Sync)
		{
			if (!loaded)
			{
				Pdfium.Load();
				loaded = true;
			}
		}
	}

	/// <summary>Opens a document held in native memory; rc is the engine's load error (0 = none).</summary>
	internal static void* OpenPDFDocument(byte* data, int size, string password, out int rc)
	{
		Init();
		lock (Sync)
		{
			void* doc = Pdfium.FPDF_LoadMemDocument(data, size, password);
			// The last error is meaningful only after a failure, so it is read only when doc is
			// null.
			rc = doc == null ? (int)(uint)Pdfium.FPDF_GetLastError() : 0;
			// Makes rc nonzero whenever doc is null, even if the engine reported 0, so callers can
			// test rc alone.
			if (doc == null && rc == 0)
				rc = 1;
			return doc;
		}
	}

	internal static byte* Buffer(byte[] bytes)
	{
		// Math.Max(1, …) gives an empty array a real one-byte block. The engine reads this memory
		// while the document is open, so UnBuffer must come after ClosePDFDocument.
		byte* p = (byte*)Marshal.AllocHGlobal(Math.Max(1, bytes.Length));
		Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
		return p;
	}

	internal static void UnBuffer(byte* buffer) { Marshal.FreeHGlobal((IntPtr)buffer); }
	/// <summary>
	/// No-op: nothing is released here.
	/// </summary>
	internal static void Finalize(void* context) { }
	internal static void ClosePDFDocument(void* doc) { lock (Sync) Pdfium.FPDF_CloseDocument(doc); }
	internal static int GetPageCount(void* doc) { lock (Sync) return Pdfium.FPDF_GetPageCount(doc); }
	internal static int GetPageMode(void* doc) { lock (Sync) return Pdfium.FPDFDoc_GetPageMode(doc); }

	internal static SizeF GetPageSize(void* doc, int index)
	{
		float* size = stackalloc float[2];
		// The success code is ignored, so a bad index still returns whatever floats are in the
		// buffer.
		lock (Sync) Pdfium.FPDF_GetPageSizeByIndexF(doc, index, size);
		return new SizeF(size[0], size[1]);
	}

	internal static void* LoadPage(void* doc, int index) { lock (Sync) return Pdfium.FPDF_LoadPage(doc, index); }
	internal static void ClosePage(void* page) { lock (Sync) Pdfium.FPDF_ClosePage(page); }
	internal static double GetPageWidth(void* page) { lock (Sync) return Pdfium.FPDF_GetPageWidthF(page); }
	internal static double GetPageHeight(void* page) { lock (Sync) return Pdfium.FPDF_GetPageHeightF(page); }
	/// <summary>
	/// UIntPtr to ulong to uint keeps the low 32 bits, and the int cast reinterprets them:
	/// 0xFFFFFFFC becomes -4.
	/// </summary>
	internal static int GetPermissions(void* doc) { lock (Sync) return (int)(uint)(ulong)Pdfium.FPDF_GetDocPermissions(doc); }
	/// <summary>
	/// The root argument is ignored. A null bookmark asks the engine for the top level of the
	/// outline.
	/// </summary>
	internal static void* GetFirstChildBookmark(void* doc, int root) { return GetFirstChildBookmark(doc, null); }
	internal static void* GetFirstChildBookmark(void* doc, void* bookmark) { lock (Sync) return Pdfium.FPDFBookmark_GetFirstChild(doc, bookmark); }
	internal static void* GetNextBookmark(void* doc, void* bookmark) { lock (Sync) return Pdfium.FPDFBookmark_GetNextSibling(doc, bookmark); }
	/// <summary>The action of a bookmark (null when it has a plain destination).</summary>
	internal static void* GetBookmarkAction(void* bookmark) { lock (Sync) return Pdfium.FPDFBookmark_GetAction(bookmark); }
	/// <summary>The action type: 1 go-to, 2 remote go-to, 3 URI, 4 launch.</summary>
	internal static int GetActionType(void* action) { lock (Sync) return (int)(uint)Pdfium.FPDFAction_GetType(action); }
	internal static void* GetActionDest(void* doc, void* action) { lock (Sync) return Pdfium.FPDFAction_GetDest(doc, action); }
	internal static void* GetBookmarkDest(void* doc, void* bookmark) { lock (Sync) return Pdfium.FPDFBookmark_GetDest(doc, bookmark); }
	/// <summary>
	/// The engine returns -1 when the destination has no page index.
	/// </summary>
	internal static int GetPageNum(void* doc, void* dest) { lock (Sync) return Pdfium.FPDFDest_GetDestPageIndex(doc, dest); }
}

/// <summary>Page-level engine calls: render, text.</summary>
internal static unsafe class NativeMethods
{
	/// <summary>
	/// Answers only the eight listed indexes, and any other index yields 0. Example for 110: Width
	/// 600 and OffsetX 20 give 600 + 40 = 640.
	/// </summary>
	internal static int GetDeviceCaps(DeviceContext* dc, int index)
	{
		switch (index)
		{
			case 8: return dc->Width;
			case 10: return dc->Height;
			case 88: return dc->DpiX;
			case 90: return dc->DpiY;
			case 110: return dc->Width + 2 * dc->OffsetX;
			case 111: return dc->Height + 2 * dc->OffsetY;
			case 112: return dc->OffsetX;
			case 113: return dc->OffsetY;
		}
		return 0;
	}

	/// <summary>Renders the page scaled to width x height at (x, y) on the device; only the part inside the device is rasterised.</summary>
	internal static void RenderPage(DeviceContext* dc, void* page, int x, int y, int width, int height, int rotation, int flags)
	{
		// Only the visible part is rasterised. Example: x = -100, width 800, on a 600×700 device
		// gives a clip of (0, 0, 600, 700), and the page is drawn into the bitmap at x - clip.X =
		// -100.
		Rectangle clip = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, dc->Width, dc->Height));
		// A target wholly outside the device draws nothing and allocates nothing.
		if (clip.Width <= 0 || clip.Height <= 0)
			return;
		lock (Backend.Sync)
		{
			void* bitmap = Pdfium.FPDFBitmap_Create(clip.Width, clip.Height, 0);
			if (bitmap == null)
				return;
			try
			{
				// Rendering draws over the existing pixels, so the white fill supplies the page
				// background.
				Pdfium.FPDFBitmap_FillRect(bitmap, 0, 0, clip.Width, clip.Height, 0xFFFFFFFF);
				// Offsets are relative to the clip origin, so the page lands in the bitmap where
				// the visible window starts.
				Pdfium.FPDF_RenderPageBitmap(bitmap, page, x - clip.X, y - clip.Y, width, height, rotation, flags);
				// The scan0 Bitmap constructor wraps the native buffer without copying it. That is
				// why the image is drawn and disposed inside the try, before the finally destroys
				// the bitmap.
				using (Bitmap image = new Bitmap(clip.Width, clip.Height, Pdfium.FPDFBitmap_GetStride(bitmap), PixelFormat.Format32bppRgb, (IntPtr)Pdfium.FPDFBitmap_GetBuffer(bitmap)))
					dc->Graphics.DrawImageUnscaled(image, clip.X, clip.Y);
			}
			finally
			{
				Pdfium.FPDFBitmap_Destroy(bitmap);
			}
		}
	}

	/// <summary>
	/// image is a GCHandle IntPtr to an Image. The region from (sourceX, sourceY) to the image's
	/// bottom-right corner is stretched into the destination rectangle; for a 200×100 image, source
	/// (50, 20) gives a 150×80 region.
	/// </summary>
	internal static void DrawImage(DeviceContext* dc, void* image, int x, int y, int width, int height, int sourceX, int sourceY)
	{
		Image img = (Image)GCHandle.FromIntPtr((IntPtr)image).Target;
		dc->Graphics.DrawImage(img, new Rectangle(x, y, width, height), sourceX, sourceY, img.Width - sourceX, img.Height - sourceY, GraphicsUnit.Pixel);
	}

	internal static void* LoadTextPage(void* page) { lock (Backend.Sync) return Pdfium.FPDFText_LoadPage(page); }
	internal static void CloseTextPage(void* text) { if (text != null) lock (Backend.Sync) Pdfium.FPDFText_ClosePage(text); }
	internal static void ClosePage(void* page) { Backend.ClosePage(page); }
	/// <summary>
	/// A null text page counts as empty, so GetText and MoveIndex work on pages without text.
	/// </summary>
	internal static int CountChars(void* text) { if (text == null) return 0; lock (Backend.Sync) return Pdfium.FPDFText_CountChars(text); }

	/// <summary>Writes count characters from start (count -1: all) and returns their number; buffer null only counts.</summary>
	internal static int GetText(void* text, int start, int count, ushort* buffer)
	{
		// Clamps the range. With 10 characters and start 4, count -1 or count 8 both become 6, and
		// start 12 gives max(0, -2) = 0.
		int length = CountChars(text);
		if (count < 0 || start + count > length)
			count = Math.Max(0, length - start);
		// With no buffer the call only sizes the request, so the caller can allocate exactly count
		// characters.
		if (buffer == null)
			return count;
		lock (Backend.Sync)
		{
			// One extra character holds the engine's terminator. Only count characters are copied
			// to the caller, without a terminator.
			ushort* temp = (ushort*)Marshal.AllocHGlobal((count + 1) * 2);
			Pdfium.FPDFText_GetText(text, start, count, temp);
			Buffer.MemoryCopy(temp, buffer, count * 2, count * 2);
			Marshal.FreeHGlobal((IntPtr)temp);
			return count;
		}
	}

	/// <summary>Native memory for a small text buffer; the caller frees it with NativeHelpers.freea.</summary>
	internal static void* Allocate(uint size)
	{
		// The uint size is cast to int, so values above int.MaxValue become negative.
		return (void*)Marshal.AllocHGlobal((int)size);
	}

	/// <summary>Moves a character index: 1/-1 by a character, 2/-2 by a word.</summary>
	internal static int MoveIndex(void* text, int index, int direction)
	{
		// Steps by ±1; with |direction| 2 it keeps stepping until a space or newline. For "ab cd
		// ef", index 3 moving +2 stops at 5, the space. The result is clamped to 0…length-1, and
		// empty text gives 0.
		int length = CountChars(text);
		int step = Math.Sign(direction);
		int result = index + step;
		if (Math.Abs(direction) == 2)
		{
			ushort c;
			// The scan stops on reaching 0 or length-1 without reading those characters.
			while (result > 0 && result < length - 1 && (c = CharAt(text, result)) != ' ' && c != '\n')
				result += step;
		}
		return Math.Max(0, Math.Min(length - 1, result));
	}

	private static ushort CharAt(void* text, int index)
	{
		// Room for one character and the terminator the engine writes.
		ushort* c = stackalloc ushort[2];
		lock (Backend.Sync) Pdfium.FPDFText_GetText(text, index, 1, c);
		return c[0];
	}

	internal static int GetCharIndexAtPos(void* text, double x, double y, double xTolerance, double yTolerance)
	{
		// Negative when no character lies within the tolerance.
		lock (Backend.Sync) return Pdfium.FPDFText_GetCharIndexAtPos(text, x, y, xTolerance, yTolerance);
	}

	/// <summary>Left, top, right, bottom of a character in page points (bottom-up).</summary>
	internal static bool GetCharBox(void* text, int index, out double left, out double top, out double right, out double bottom)
	{
		double l, r, b, t;
		int ok;
		lock (Backend.Sync) ok = Pdfium.FPDFText_GetCharBox(text, index, &l, &r, &b, &t);
		left = l; top = t; right = r; bottom = b;
		return ok != 0;
	}

	/// <summary>
	/// GetRect reads the rectangles computed by the latest CountRects, so call this first.
	/// </summary>
	internal static int CountRects(void* text, int start, int count) { lock (Backend.Sync) return Pdfium.FPDFText_CountRects(text, start, count); }

	internal static void GetRect(void* text, int index, out double left, out double top, out double right, out double bottom)
	{
		double l, t, r, b;
		// The success code is ignored, so an index out of range leaves the out values unset by the
		// engine.
		lock (Backend.Sync) Pdfium.FPDFText_GetRect(text, index, &l, &t, &r, &b);
		left = l; top = t; right = r; bottom = b;
	}
}

/// <summary>Helpers in the shape of the C runtime calls the code names.</summary>
internal static unsafe class NativeHelpers
{
	internal static int GetDeviceCaps(DeviceContext* dc, int index) { return NativeMethods.GetDeviceCaps(dc, index); }
	/// <summary>
	/// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
	/// </summary>
	internal static int Round(float value) { return (int)Math.Round(value); }
	/// <summary>
	/// At least 2 bytes, so a zero size still holds one UTF-16 terminator.
	/// </summary>
	internal static void* malloca(uint size) { return (void*)Marshal.AllocHGlobal((int)Math.Max(2, size)); }
	internal static void freea(void* p) { Marshal.FreeHGlobal((IntPtr)p); }

	/// <summary>Bookmark title as UTF-16 with terminator; returns the byte length.</summary>
	internal static uint GetBookmarkTitle(void* bookmark, void* buffer, uint length)
	{
		// When length is too small the engine writes nothing but still returns the needed size, so
		// callers can ask twice.
		lock (Backend.Sync) return (uint)Pdfium.FPDFBookmark_GetTitle(bookmark, buffer, (UIntPtr)length);
	}

	/// <summary>The file path of a launch/remote action as UTF-16 with terminator; returns the byte length.</summary>
	internal static uint GetActionFilePath(void* action, void* buffer, uint length)
	{
		byte[] utf8;
		lock (Backend.Sync)
		{
			// The first call with a null buffer returns the UTF-8 byte length including the
			// terminator, and the second fills the array.
			uint n = (uint)Pdfium.FPDFAction_GetFilePath(action, null, UIntPtr.Zero);
			utf8 = new byte[n];
			fixed (byte* p = utf8)
				if (n > 0) Pdfium.FPDFAction_GetFilePath(action, p, (UIntPtr)n);
		}
		// Decodes the UTF-8 bytes and drops the terminator before re-encoding as UTF-16.
		string s = System.Text.Encoding.UTF8.GetString(utf8).TrimEnd('\0');
		// Two bytes per UTF-16 unit plus a terminator: "a/b.pdf" (7 characters) needs 16 bytes.
		uint needed = (uint)(s.Length + 1) * 2;
		// A null or short buffer gets nothing, but the needed size is returned either way.
		if (buffer != null && length >= needed)
		{
			char* c = (char*)buffer;
			for (int i = 0; i < s.Length; i++) c[i] = s[i];
			c[s.Length] = '\0';
		}
		return needed;
	}
}
