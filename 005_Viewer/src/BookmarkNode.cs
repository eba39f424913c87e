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
        len = NativeHelpers.GetBookmarkTitle(index, null, 0);
        tagName = NativeHelpers.malloca(len);
        NativeHelpers.GetBookmarkTitle(index, tagName, len);
        IntPtr stringPointer = (IntPtr)tagName;
        this.Text = Marshal.PtrToStringUni(stringPointer);
        NativeHelpers.freea(tagName);
    } ////BookmarkNode

    internal unsafe void* IndexAddress
    {
        get { return tocStreamPointer; }
    } ////IndexAddress

} ////BookmarkNode
