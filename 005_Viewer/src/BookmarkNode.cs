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
        length = Module1.bookmarkTitle(bookmark, null, 0);
        buffer = Module1.malloca(length);
        Module1.bookmarkTitle(bookmark, buffer, length);
        IntPtr stringPointer = (IntPtr)buffer;
        this.Text = Marshal.PtrToStringUni(stringPointer);
        Module1.freea(buffer);
    } ////BookmarkNode

    internal unsafe void* BookmarkHandle
    {
        get { return bookmark; }
    } ////BookmarkHandle

} ////BookmarkNode
