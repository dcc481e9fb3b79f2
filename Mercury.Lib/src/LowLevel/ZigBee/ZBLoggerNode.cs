/*
 * A mutable record of a logger node: its addresses, identifier, tool and firmware details, and
 * file settings. Two nodes are equal only when both 16-bit addresses are two bytes long, both
 * 64-bit addresses are eight bytes long, every byte matches, and the identifiers match. The hash
 * uses only the identifier, which equal nodes always share.
 */
namespace Mercury.Lib.LowLevel.ZigBee {
   public class ZBLoggerNode {
      public byte[] Address16 { get; set; }
      public byte[] Address64 { get; set; }
      public string NodeIdentifier { get; set; }
      public byte ToolID { get; set; }
      public byte FirmwareWeek { get; set; }
      public int FirmwareYear { get; set; }
      public byte SubToolID { get; set; }
      public string Filename1 { get; set; }
      public string Filename2 { get; set; }
      public bool SingleFile { get; set; }
      public bool AppendToExistingFile { get; set; }
      public string[] SerialNumbers { get; set; }

      /// <summary>
      /// Only the addresses and the identifier are set here; the tool, firmware, file and serial
      /// number properties keep their defaults until assigned.
      /// </summary>
      public ZBLoggerNode(byte[] address64, byte[] address16, string nodeIdentifier) {
         Address16 = address16;
         Address64 = address64;
         NodeIdentifier = nodeIdentifier;
      }

      #region Equality/Hashing

      public override bool Equals(object obj) {
         if (obj == null)
            return false;

         // The as cast yields null for any other type, so an object that is not a node compares
         // unequal.
         ZBLoggerNode node = obj as ZBLoggerNode;
         if (node == null)
            return false;

         return ValueEquals(node);
      }

      /// <summary>
      /// This typed overload skips the cast and runs the same value comparison.
      /// </summary>
      public bool Equals(ZBLoggerNode node) {
         if (node == null)
            return false;

         return ValueEquals(node);
      }

      private bool ValueEquals(ZBLoggerNode node) {
         // -------------------------------------------------------------
         // Compare 16-bit address buffers.
         // -------------------------------------------------------------
         if (Address16 == null || node.Address16 == null)
            return false;

         // Both sides must be exactly two bytes long; a null array or any other length makes the
         // nodes unequal.
         if (Address16.Length != 2 || Address16.Length != node.Address16.Length)
            return false;

         if (Address16[0] != node.Address16[0] || Address16[1] != node.Address16[1])
            return false;

         // -------------------------------------------------------------
         // Compare 64-bit address buffers.
         // -------------------------------------------------------------
         if (Address64 == null || node.Address64 == null)
            return false;

         // Both sides must be exactly eight bytes long before the eight bytes are compared one by
         // one.
         if (Address64.Length != 8 || Address64.Length != node.Address64.Length)
            return false;

         if (Address64[0] != node.Address64[0] || Address64[1] != node.Address64[1] ||
              Address64[2] != node.Address64[2] || Address64[3] != node.Address64[3] ||
              Address64[4] != node.Address64[4] || Address64[5] != node.Address64[5] ||
              Address64[6] != node.Address64[6] || Address64[7] != node.Address64[7])
            return false;

         // -------------------------------------------------------------
         // Compare node identifiers.
         // -------------------------------------------------------------
         if (NodeIdentifier != node.NodeIdentifier)
            return false;

         return true;
      }

      /// <summary>
      /// Hashing only the identifier is consistent with ValueEquals, which requires equal
      /// identifiers. Changing NodeIdentifier while the node sits in a hashed collection would make
      /// it impossible to find there.
      /// </summary>
      public override int GetHashCode() {
         return NodeIdentifier.GetHashCode();
      }

      #endregion

      /// <summary>
      /// Returns just the identifier, so a node's text form is its name alone.
      /// </summary>
      public override string ToString() {
         return NodeIdentifier;
      }

   } // public class ZBLoggerNode
} // namespace Mercury.Lib.LowLevel.ZigBee
