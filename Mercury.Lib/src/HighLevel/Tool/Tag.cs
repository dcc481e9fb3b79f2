/*
 * A tag is an ID paired with either a byte address, used when parsing, or a data array. The
 * address constructor leaves Length and data unset; the data constructor sets Length from the
 * array.
 */
namespace Mercury.Lib.HighLevel.Tool
{
    public class Tag
    {
        public ushort ID;
        public ushort Address;
        public uint Length;
        public byte[] data;

        /// <summary>
        /// Argument order is ID then address.
        /// </summary>
        public Tag(ushort id, ushort address)
        {
            ID = id;
            Address = address;
        }

        public Tag(ushort id, byte[] d)
        {
            ID = id;
            data = d;
            Length = (uint)d.Length;
        }
    }
}
