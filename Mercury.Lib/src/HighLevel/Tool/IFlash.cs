using System.Collections.Generic;
using SharedLibs;


namespace Mercury.Lib.HighLevel.Tool
{
    /// <summary>
    /// Tags are keyed by their ID.
    /// </summary>
    public class IFlash
    {
        public Dictionary<ushort, Tag> Tags;

        /// <summary>
        /// Parses an array of bytes from a digi IFlash to get the data.
        /// </summary>
        /// <param name="iBytes"></param>
        public IFlash(byte[] iBytes)
        {
            Tags = GetTagsFromBytes(iBytes);
        }

        /// <summary>
        /// Parses an array of bytes from a digi IFlash to get the data.
        /// </summary>
        /// <param name="iBytes"></param>
        public static Dictionary<ushort, Tag> GetTagsFromBytes(byte[] iBytes)
        {
            Dictionary<ushort, Tag> tags = new Dictionary<ushort, Tag>();

            // The tag table is read backwards from the end of the buffer, four bytes per entry:
            // address then ID.
            int index = iBytes.Length;

            ushort id = 0;
            ushort address = 0;

            bool done = false;

            // Find all the tags first.
            while (!done)
            {
                address = System.BitConverter.ToUInt16(iBytes, index - 2);
                id = System.BitConverter.ToUInt16(iBytes, index - 4);

                // An address of 0xFFFF marks an empty slot and is skipped, but scanning goes on.
                if (address != 0xFFFF)
                {
                    Tag tag = new Tag(id, address);
                    // Two entries with the same ID make Add throw.
                    tags.Add(id, tag);
                }
                index -= 4;

                // Stops at an all-0xFFFF entry or when fewer than four bytes remain.
                if ((address == 0xFFFF && id == 0xFFFF) || (index < 4))
                {
                    done = true;
                }
            }

            // Back through all the tags and add the data
            foreach (Tag tag in tags.Values)
            {
                // Each data block starts with a four-byte length followed by that many data bytes.
                tag.Length = System.BitConverter.ToUInt32(iBytes, tag.Address);
                tag.data = new byte[tag.Length];

                System.Array.Copy(iBytes, tag.Address + 4, tag.data, 0, tag.Length);
            }
            return tags;
        }

        /// <summary>
        /// Builds an array of bytes for a digi IFlash from the tags.
        /// </summary>
        /// <param name="tags"></param>
        public static byte[] GetBytesFromTags(Dictionary<ushort, Tag> tags)
        {
            // Unused space is left as 0xFF, which is what the reader treats as empty.
            byte[] buffer = ByteUtilities.Create0xFFByteArray(65536);

            ushort bufferIndex = 0;
            ushort index = (65536 - 4); // offset the last 4 bytes

            Tag tempTag;
            // Tag 9999 is always written first, at data offset 0; if absent a four-byte zero tag
            // takes its place.
            if (tags.ContainsKey(9999))
            {
                tempTag = tags[9999];
            }
            else
            {
                tempTag = new Tag(9999, 0);
                tempTag.Length = 4;
                tempTag.data = ByteUtilities.Create0x00ByteArray(4);
            }

            System.Array.Copy(System.BitConverter.GetBytes(bufferIndex), 0, buffer, index + 2, 2);
            System.Array.Copy(System.BitConverter.GetBytes(tempTag.ID), 0, buffer, index, 2);
            System.Array.Copy(System.BitConverter.GetBytes(tempTag.Length), 0, buffer, bufferIndex, 4);
            System.Array.Copy(tempTag.data, 0, buffer, bufferIndex + 4, tempTag.Length);

            // adjust the pointer for offsets and padding
            bufferIndex += 4;
            // Data of four bytes or less still takes eight bytes with its length; larger data
            // packs with no extra padding.
            if (tempTag.Length <= 4)
            {
                bufferIndex += 4;
            }
            else
            {
                bufferIndex += (ushort)tempTag.Length;
            }
            index -= 4;

            // Back through all the tags and add the data
            foreach (Tag tag in tags.Values)
            {
                // Make Sure it fits.
                if ((bufferIndex + 4 + tag.Length) > index)
                {
                    throw new LibException("Error 2017", "IFlash is Full");
                }

                // Tag 9999 was already written above, so it is skipped here.
                if (tag.ID != 9999)
                {
                    System.Array.Copy(System.BitConverter.GetBytes(bufferIndex), 0, buffer, index + 2, 2);
                    System.Array.Copy(System.BitConverter.GetBytes(tag.ID), 0, buffer, index, 2);
                    System.Array.Copy(System.BitConverter.GetBytes(tag.Length), 0, buffer, bufferIndex, 4);
                    System.Array.Copy(tag.data, 0, buffer, bufferIndex + 4, tag.Length);

                    // adjust the pointer for offsets and padding
                    index -= 4;
                    bufferIndex += 4;
                    if (tag.Length <= 4)
                    {
                        bufferIndex += 4;
                    }
                    else
                    {
                        bufferIndex += (ushort)tag.Length;
                    }
                }

            }

            return buffer;
        }
    }
}
