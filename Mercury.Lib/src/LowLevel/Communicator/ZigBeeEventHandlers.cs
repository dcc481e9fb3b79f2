/*
 * Declares the handler types a ZigBee link uses to report radio events: a node joining, each kind
 * of node reply, and errors. Each takes the sender and an argument object from the ZigBee events
 * namespace brought in here, so a subscriber reads the parsed reply from its own typed argument
 * and never casts. The file holds no state and needs no call order.
 */
using Mercury.Lib.LowLevel.ZigBee.Events;

namespace Mercury.Lib.LowLevel.Communicator
{
    /// <summary>
    /// Raised by ZigBeeCommunicator when a node announces itself or answers node discovery.
    /// </summary>
    public delegate void ZigBeeNodeJoined(object sender, ZBNodeJoinedEventArgs e);

    // One handler per node reply (and for errors), raised by ZigBeeCommunicator with the parsed reply.
    public delegate void ZigBeeAlwaysOnModeReceived(object sender, ZBAlwaysOnModeReceivedEventArgs e);
    public delegate void ZigBeeBootloadReceived(object sender, ZBBootloadReceivedEventArgs e);
    public delegate void ZigBeeCyclicSleepModeReceived(object sender, ZBCyclicSleepModeReceivedEventArgs e);
    public delegate void ZigBeeEraseSector0Received(object sender, ZBEraseSector0ReceivedEventArgs e);
    /// <summary>
    /// Failures have their own handler type and argument, ZBErrorReceivedEventArgs, apart from the
    /// reply handlers of the other commands.
    /// </summary>
    public delegate void ZigBeeErrorReceived(object sender, ZBErrorReceivedEventArgs e);
    public delegate void ZigBeeGetSampleCountsReceived(object sender, ZBGetSampleCountsReceivedEventArgs e);
    public delegate void ZigBeeGetSampleRealReceived(object sender, ZBGetSampleRealReceivedEventArgs e);
    public delegate void ZigBeeGetToolIDReceived(object sender, ZBGetToolIDReceivedEventArgs e);
    public delegate void ZigBeeNullResponseReceived(object sender, ZBNullResponseReceivedEventArgs e);
    public delegate void ZigBeeReadEEPROMReceived(object sender, ZBReadEEPROMReceivedEventArgs e);
    public delegate void ZigBeeReadMemoryReceived(object sender, ZBReadMemoryReceivedEventArgs e);
    public delegate void ZigBeeReadSerialNumberReceived(object sender, ZBReadSerialNumberReceivedEventArgs e);
    public delegate void ZigBeeSampleReceived(object sender, ZBSampleReceivedEventArgs e);
    public delegate void ZigBeeStopContinousSamplingReceived(object sender, ZBStopContinousSamplingReceivedEventArgs e);
    /// <summary>
    /// Updating the encryption key, the PAN ID, or both together each has its own handler and
    /// argument type, so code that handles one of these does not also receive the other two.
    /// </summary>
    public delegate void ZigBeeUpdateEncryptionKeyReceived(object sender, ZBUpdateEncryptionKeyReceivedEventArgs e);
    public delegate void ZigBeeUpdatePanIDReceived(object sender, ZBUpdatePanIDReceivedEventArgs e);
    /// <summary>
    /// This combined update has its own handler, apart from the PAN ID handler above and the
    /// encryption key handler.
    /// </summary>
    public delegate void ZigBeeUpdatePanIDEncryptionKeyReceived(object sender, ZBUpdatePanIDEncryptionKeyReceivedEventArgs e);
    public delegate void ZigBeeUpdateRateReceived(object sender, ZBUpdateRateReceivedEventArgs e);
    public delegate void ZigBeeWriteEEPROMReceived(object sender, ZBWriteEEPROMReceivedEventArgs e);
    public delegate void ZigBeeWriteMemoryReceived(object sender, ZBWriteMemoryReceivedEventArgs e);
    public delegate void ZigBeeWriteSerialNumberReceived(object sender, ZBWriteSerialNumberReceivedEventArgs e);
}
