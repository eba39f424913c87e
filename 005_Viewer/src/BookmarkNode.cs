using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

internal class BookmarkNode : TreeNode
{
    private unsafe void* tocStreamPointer;

    internal unsafe BookmarkNode(void* index)
    {
        this.tocStreamPointer = index;
        void* tagName;
        uint len;
        len = Module1.bookmarkTitle(index, null, 0);
        tagName = Module1.malloca(len);
        Module1.bookmarkTitle(index, tagName, len);
        IntPtr stringPointer = (IntPtr)tagName;
        this.Text = Marshal.PtrToStringUni(stringPointer);
        Module1.freea(tagName);
    } ////BookmarkNode

    internal unsafe void* IndexAddress
    {
        get { return tocStreamPointer; }
    } ////IndexAddress

} ////BookmarkNode
