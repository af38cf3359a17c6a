/*
 * Contract for buffering incoming byte chunks until a complete message can be read.
 */
namespace DataCollection
{
    public interface StreamDataProcessor
    {
        void Clear();
        void Add(byte[] data);
        bool HasFoundCompleteData();
        int BytesToRead();
        void Read(byte[] buffer);
    }
}
