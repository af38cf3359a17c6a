/*
 * Splits a byte stream into length-prefixed packets. Each packet starts with a header of
 * PacketSizeBytesCount bytes giving the body length, either as ASCII digits or as a 1-, 2- or
 * 4-byte binary integer. Add parses the header once enough bytes are buffered. Read hands out the
 * body, removes header and body, and re-parses the next header from what remains. mPackSize is -1
 * while no header is known.
 */
using System;
using System.Collections.Generic;

namespace DataCollection
{
    public class VariedLengthDataProcessor : StreamDataProcessor
    {
        #region 数据成员

        private int mPackSize = -1;
        private bool mIsAscii = true;
        private int mPacketSizeBytesCount = -1;
        private List<byte> mData = new List<byte>();

        #endregion

        #region 公共成员

        public void Add(byte[] data)
        {
            mData.AddRange(data);
            // The header is parsed once more bytes than the header length are buffered, and parsed
            // again on every later Add.
            if (mData.Count > mPacketSizeBytesCount)
            {
                if (mIsAscii)
                {
                    string temp = "";
                    for (int i = 0; i < mPacketSizeBytesCount; ++i)
                    {
                        temp += System.Convert.ToChar(mData[i]);
                    }

                    // ASCII example with a 4-byte header: "0012" followed by data gives a body
                    // length of 12. A non-digit header byte makes Convert.ToInt32 throw.
                    mPackSize = System.Convert.ToInt32(temp);
                }
                else
                {
                    if (1 == mPacketSizeBytesCount)
                    {
                        mPackSize = mData[0];
                        return;
                    }

                    byte[] tempBytes = new byte[mPacketSizeBytesCount];
                    for (int i = 0; i < mPacketSizeBytesCount; ++i)
                    {
                        // Header bytes are reversed before BitConverter, so a header sent most
                        // significant byte first reads correctly on a little-endian machine: 00 05
                        // becomes 05 00, and ToInt16 gives 5.
                        tempBytes[i] = mData[mPacketSizeBytesCount - 1 - i];
                    }

                    if (2 == mPacketSizeBytesCount)
                    {
                        mPackSize = BitConverter.ToInt16(tempBytes, 0);
                    }
                    else if (4 == mPacketSizeBytesCount)
                    {
                        mPackSize = BitConverter.ToInt32(tempBytes, 0);
                    }
                }
            }
        }

        public int BytesToRead()
        {
            // Returns the body length only when the whole body is buffered, otherwise -1.
            if ((mPackSize >= 0) && ((mData.Count - mPacketSizeBytesCount) >= mPackSize))
                return mPackSize;

            return -1;
        }

        public void Clear()
        {
            mPackSize = -1;
            mData.Clear();
        }

        public bool HasFoundCompleteData()
        {
            if (mPackSize < 0)
                return false;

            return (mData.Count - mPacketSizeBytesCount >= mPackSize);
        }

        public void Read(byte[] buffer)
        {
            if (!HasFoundCompleteData())
                throw new Exception("data packet is not ready");

            // Copies only the body, skipping the header; buffer must hold at least mPackSize
            // bytes.
            mData.CopyTo(mPacketSizeBytesCount, buffer, 0, mPackSize);
            mData.RemoveRange(0, mPacketSizeBytesCount + mPackSize);
            mPackSize = -1;
            // An empty Add re-parses the header of any leftover bytes, so a following packet
            // already buffered becomes ready without new data.
            Add(new byte[0]);
        }

        #endregion

        #region 属性

        public bool IsAscii
        {
            get { return mIsAscii; }
            set { mIsAscii = value; }
        }

        public int PacketSizeBytesCount
        {
            get { return mPacketSizeBytesCount; }
            set
            {
                // ASCII mode accepts any count, while binary mode allows only 1, 2 or 4. Set
                // IsAscii first, since the check uses the current mode.
                if (mIsAscii)
                {
                    mPacketSizeBytesCount = value;
                    return;
                }

                if (value != 1 && value != 2 && value != 4)
                    throw new Exception("invalid value, byte count of a packet size must be 1,2, or 4");

                mPacketSizeBytesCount = value;
            }
        }

        #endregion
    }
}
