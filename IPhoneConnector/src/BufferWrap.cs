/*
 * Holds a byte array with a separate length; the constructor stores both without checking.
 */
namespace IPhoneConnector
{
    class BufferWrap
    {
        public byte[] bytes;
        public int len;
        public BufferWrap(byte[] bytes, int len)
        {
            this.bytes = bytes;
            this.len = len;
        }
    }
}
