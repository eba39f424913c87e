/*
 * Stores two boxed value-type slots, read as page and index by HighlightHolder; the constructor
 * calls Reset.
 */
using System;
using System.Runtime.CompilerServices;

internal partial class ValuePair
{
    private ValueType first;
    private ValueType second;

    internal ValuePair() {
        this.Reset();
    }

    internal ValueType First {
        get { return first; }
        set { first = value; }
    }
}
