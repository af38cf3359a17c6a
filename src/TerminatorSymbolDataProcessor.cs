/*
 * Splits a byte stream into packets ended by a terminator pattern. Add appends bytes and, if no
 * packet is pending, finds the first terminator. Read copies out the bytes before it, drops them
 * together with the terminator, and looks for the next one. mFirstTermPos, the start of the first
 * terminator or -1, is both the packet length and the ready flag.
 */
using System;
using System.Collections.Generic;

namespace DataCollection
{
    public class TerminatorSymbolDataProcessor : StreamDataProcessor
    {
        public void Add(byte[] data)
        {
            mData.AddRange(data);
            if (mFirstTermPos < 0)
                mFirstTermPos = FindTermSymbols(mData, mTermSymbols);
        }

        public int BytesToRead()
        {
            return mFirstTermPos;
        }

        public void Clear()
        {
            mData.Clear();
            mFirstTermPos = -1;
        }


        private int FindTermSymbols(List<byte> inData, byte[] pattern)
        {
            if (inData.Count >= pattern.Length)
            {
                int endPos = inData.Count - pattern.Length;

                // Example with pattern "\r\n" and data "AB\r\nC": endPos is 3 and the first match
                // is at i = 2, so 2 is returned.
                for (int i = 0; i <= endPos; ++i)
                {
                    bool matched = true;
                    for (int j = 0; j < pattern.Length; ++j)
                        if (inData[i + j] != pattern[j])
                        {
                            matched = false;
                            break;
                        }

                    if (matched)
                        return i;
                }
            }

            return -1;
        }

        public bool HasFoundCompleteData()
        {
            return mFirstTermPos >= 0;
        }

        public void Read(byte[] buffer)
        {
            if (mFirstTermPos < 0)
                throw new Exception("packet is not ready");

            // buffer must hold at least BytesToRead() bytes; the terminator itself is not copied.
            mData.CopyTo(0, buffer, 0, mFirstTermPos);
            mData.RemoveRange(0, mFirstTermPos + mTermSymbols.Length);
            // Rescans what remains, so several packets delivered in one Add can be read one after
            // another; after "AB\r\nC" only "C" is left and the position becomes -1.
            mFirstTermPos = FindTermSymbols(mData, mTermSymbols);
        }

        #region 属性

        public byte[] Pattern
        {
            get { return mTermSymbols; }
            set
            {
                // Copied, so later changes to the caller's array have no effect.
                mTermSymbols = new byte[value.Length];
                value.CopyTo(mTermSymbols, 0);
            }
        }

        #endregion

        #region 数据成员

        private List<byte> mData = new List<byte>();
        private int mFirstTermPos = -1;
        private byte[] mTermSymbols;

        #endregion
    }
}
