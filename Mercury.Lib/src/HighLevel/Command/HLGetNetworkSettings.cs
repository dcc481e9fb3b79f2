/*
 * Reads one network adaptor's settings from the device into properties that stay unset until
 * Execute runs. Execute sends the adaptor number as the only payload byte. It then walks the reply
 * from index 5 with a running cursor: adaptor, DHCP flag, and, only when DHCP is off, a four-byte
 * address, a CIDR prefix length and a four-byte gateway.
 */
using Mercury.Lib.HighLevel.Command;
using Mercury.Lib.LowLevel.Command;
using System.Net;
using SharedLibs;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLGetNetworkSettings : IHLCommand
    {
        #region Properties


        public byte Adaptor
        {
            get;
            private set;
        }

        public bool DHCP
        {
            get;
            private set;
        }

        public IPAddress NetworkAddress
        {
            get;
            private set;
        }

        public byte CIDR
        {
            get;
            private set;
        }

        public IPAddress GatewayAddress
        {
            get;
            private set;
        }

        public bool GatewayDefined
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public HLGetNetworkSettings(byte adaptor)
        {
            this.Adaptor = adaptor;
        }
        #endregion

        #region IHLCommand implementation
        /// <summary>
        /// Excecutes the Myriad Get Network Settings command.
        /// </summary>
        /// <param name="communicator">Communicator.</param>
        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            try
            {
                byte[] indata = new byte[1];
                indata[0] = Adaptor;
                byte[] o = communicator.Write(new LLGenericCommand(LLCommandType.GetNetworkSettings, indata));
                // Parsing skips the first five reply bytes. Each read advances i, so the field
                // order here must match the reply layout.
                int i = 5;
                // The adaptor value from the reply overwrites the one given to the constructor.
                Adaptor = o[i++];
                if (o[i++] == 1)
                {
                    DHCP = true;
                }
                else
                {
                    DHCP = false;
                }
                // With DHCP on, NetworkAddress, CIDR, GatewayAddress and GatewayDefined keep their
                // earlier values, which are null, 0 or false on a new instance.
                if (!DHCP)
                {
                    byte[] ad = new byte[4];
                    ad[0] = o[i++];
                    ad[1] = o[i++];
                    ad[2] = o[i++];
                    ad[3] = o[i++];
                    this.NetworkAddress = new IPAddress(ad);
                    CIDR = o[i++];
                    ad[0] = o[i++];
                    ad[1] = o[i++];
                    ad[2] = o[i++];
                    ad[3] = o[i++];
                    GatewayAddress = new IPAddress(ad);
                    if ((ad[0]==0) && (ad[1]==0) && (ad[2]==0) && (ad[3]==0))
                        GatewayDefined = false;
                    else
                        GatewayDefined = true;
                }
            }
            catch (LibException e)
            {
                // We just need to throw this generic.
                throw e;
            }
        }
        #endregion
    }
}
