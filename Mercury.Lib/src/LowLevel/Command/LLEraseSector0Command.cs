/*
 * Fixes the sector byte of LLEraseSectorCommand's 11-byte frame to 0.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class LLEraseSector0Command : LLEraseSectorCommand
    {
        public LLEraseSector0Command()
            : base(0x00)
        {
        }
    }
}
