/*
 * Shows a native bookmark's title as the text of a tree node, and keeps the raw bookmark pointer
 * so callers can get it back through BookmarkHandle.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

internal class BookmarkNode : TreeNode
{
    private unsafe void* bookmark;

    internal unsafe BookmarkNode(void* bookmark)
    {
        this.bookmark = bookmark;
        void* buffer;
        uint length;
        // A first call with a null buffer and zero size gives the length that sizes the buffer.
        // The second call fills that buffer with a UTF-16 string, which PtrToStringUni turns into
        // the node text.
        length = NativeHelpers.GetBookmarkTitle(bookmark, null, 0);
        buffer = NativeHelpers.malloca(length);
        NativeHelpers.GetBookmarkTitle(bookmark, buffer, length);
        IntPtr stringPointer = (IntPtr)buffer;
        this.Text = Marshal.PtrToStringUni(stringPointer);
        NativeHelpers.freea(buffer);
    } ////BookmarkNode

    internal unsafe void* BookmarkHandle
    {
        get { return bookmark; }
    } ////BookmarkHandle

} ////BookmarkNode
