/*
 * Exception thrown by the Intel HEX parser; it carries one of four failure kinds, and the kind's
 * name becomes the message.
 */
using System;

namespace Mercury.Lib.HighLevel.Calibration.IntelHexParser
{
  public class IntelHexParserException : Exception
  {
    public enum Kind
    {
      INVALID_LINE,
      MISSING_START_CODE,
      UNSUPPORTED_RECORD_TYPE,
      INVALID_CHECKSUM
    }

    public Kind MyKind { get; internal set; }

    internal IntelHexParserException(Kind kind) : base(kind.ToString()) {
      MyKind = kind;
    }
  }
}
