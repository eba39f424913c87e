/*
 * Plain data types that the viewer fills from the native engine: page sizes, a bookmark tree,
 * permission flags and an exception hierarchy. It also holds internal helpers for licence state,
 * file bytes in native memory and a fixed-size print settings block. Setters and list additions
 * are internal, so outside code can read pages, bookmarks and permissions but not change them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer
{
    /// <summary>Size of a page in points.</summary>
    public class PdfPage
    {
        public float Width { get; internal set; }
        public float Height { get; internal set; }
    }

    /// <summary>An outline entry: title, target page (one-based, 0 if none) and children.</summary>
    public class Bookmark
    {
        /// <summary>
        /// Created with the object, so ChildBookmarks is never null; a leaf bookmark has an empty
        /// list.
        /// </summary>
        private BookmarkList childBookmarks = new BookmarkList();
        internal unsafe void* Handle;
        public string Title { get; internal set; }
        public int PageNumber { get; internal set; }
        public BookmarkList ChildBookmarks { get { return childBookmarks; } }
    }

    /// <summary>
    /// Indexing and enumeration are public but adding is internal; the indexer throws outside 0 to
    /// Count-1.
    /// </summary>
    public class BookmarkList : IEnumerable<Bookmark>
    {
        private List<Bookmark> items = new List<Bookmark>();
        public int Count { get { return items.Count; } }
        public Bookmark this[int index] { get { return items[index]; } }
        internal void Add(Bookmark bookmark) { items.Add(bookmark); }
        public IEnumerator<Bookmark> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>Document permissions.</summary>
    public class Permission
    {
        private bool print;
        private bool modify;
        /// <summary>
        /// MarshalAs U1 describes each flag as a one-byte boolean for interop calls.
        /// </summary>
        internal Permission([MarshalAs(UnmanagedType.U1)] bool print, [MarshalAs(UnmanagedType.U1)] bool modify)
        {
            this.print = print;
            this.modify = modify;
        }
        public bool Print { get { return print; } }
        public bool Modify { get { return modify; } }
    }

    public class PdfViewerException : Exception
    {
        public PdfViewerException(string message) : base(message) { }
    }

    public class DocumentLoadException : PdfViewerException
    {
        public DocumentLoadException(string message) : base(message) { }
    }

    /// <summary>
    /// Because this derives from DocumentLoadException, a handler for that type also catches
    /// password failures.
    /// </summary>
    public class InvalidPasswordException : DocumentLoadException
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

}

/// <summary>Licence state. No key is accepted here, so the product is always unlicensed.</summary>
internal static class ViewerLicense
{
    internal static bool IsLicensed { get { return false; } }
}

/// <summary>Holds the file bytes of a document in native memory for the engine.</summary>
internal unsafe class DocumentBuffer
{
    internal byte* Data;
    internal int Length;
    internal string Path;

    /// <summary>
    /// Length is taken from the managed array before Backend.Buffer runs, so it equals the file
    /// size at the time of reading.
    /// </summary>
    internal DocumentBuffer(string path)
    {
        Path = path;
        byte[] bytes = System.IO.File.ReadAllBytes(path);
        Length = bytes.Length;
        Data = Backend.Buffer(bytes);
    }
}

/// <summary>A DEVMODEW block read by byte offset.</summary>
internal unsafe struct DevModeStruct
{
    /// <summary>
    /// The fixed inline array keeps the struct free of managed references, 220 bytes long.
    /// </summary>
    internal fixed byte Bytes[220];
}
