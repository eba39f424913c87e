/*
 * Event data holding a page number and a position, both fixed at construction. The constructor's
 * first argument becomes PageNumber and its second becomes Position.
 */
using System;

public class ViewPositionEventArgs : System.EventArgs
{
    private int intPageNumber;
    private int intPosition;

    internal ViewPositionEventArgs(int length, int value)
    {
        intPageNumber = length;
        intPosition = value;
    } ////constructor

    internal int PageNumber
    {
        get { return intPageNumber; }
    }

    internal int Position
    {
        get { return intPosition; }
    }
} ////ViewPositionEventArgs
