/*
 * Event data wrapping a zero-filled byte array of the given size, exposed as Data.
 */
using System;

namespace DataCollection;

public class DataReceviedEventArgs : EventArgs
{
    private byte[] mData;

    public DataReceviedEventArgs(int size)
    {
        mData = new byte[size];
    }

    public byte[] Data { get => mData; }
}
