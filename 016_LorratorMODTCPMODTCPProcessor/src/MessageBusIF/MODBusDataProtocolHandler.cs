using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Hardware;
using Lorrator.MODTCP.MODTCPProcessor.MessageBusIF;
using ALRITRA.Library.ProtocolHandlers;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
    /// <summary>
    /// Protocol Handler for MOD BUS TCP/IP, based on an absurdly simplified header processing
    /// mechanism.
    /// </summary>
    internal class MODBusDataProtocolHandler : HeaderProtocolHandler
    {
        /// <summary>
        /// Modbus TCP header size in bytes: a 2-byte transaction id, 2 further bytes written as
        /// zero, and a 2-byte length.
        /// </summary>
        private const Int32 ModBusHeaderTxLength = 6;
        private const Int32 ModBusHeaderRxLength = 6;

        /// <summary>
        /// Set when the request sent last is a log download (512 registers), whose reply has its
        /// own layout.
        /// </summary>
        private bool downloading;
        private Object receivedData;
        private Int32 receivedDataLength;
        public override object ReceivedData { get { return receivedData; } protected set { receivedData = value; } }
        public override int ReceivedDataLength { get { return receivedDataLength; } }

        /// <summary>
        /// Called once everything has arrived
        /// </summary>
        /// <param name="bytesReceived">number of bytes received</param>
        /// <param name="socket">socket</param>
        /// <param name="callback">callback to use</param>
        /// <param name="socketState">user state</param>
        /// <returns></returns>
        public override Boolean ReceiveComplete(Int32 bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, Object socketState)
        {
            bool rc = base.ReceiveComplete(bytesReceived, socket, callback, socketState);
            if (rc)
            {
                // This is where we need to convert the data that we have received into the correct packet - so we can work out which 
                // transacion this belongs to
                try
                {
                    // Puts the header back in front of the body so that MODPDU can parse the full
                    // frame and get the transaction id. If parsing fails, the raw body and its
                    // length are passed on instead.
                    List<Byte> pdu = new List<byte>();
                    pdu.AddRange(this.HeaderBytes);
                    pdu.AddRange((byte[])base.ReceivedData);
                    var data = pdu.ToArray();
                    var response = MODPDU.Create(data, 0, DeviceProtocol.ProtocolType.MODBus, downloading);
                    this.receivedData = response;
                    this.receivedDataLength = data.Length;
                }
                catch
                {
                    this.receivedData = base.ReceivedData;
                    this.receivedDataLength = base.ReceivedDataLength;
                }
            }

            return rc;
        }

        #region Abstract method implementation

        /// <summary>
        /// Not used as we dont want this variable length type message.
        /// </summary>
        protected override Byte[] CreateBody(Object obj)
        {
            // Returns null because CreateHeader builds the whole frame, header and PDU together.
            return null;
        }

        /// <summary>
        /// Creates the Modbus TCP header based on the limited number of valid PDU codes.
        /// </summary>
        protected override Byte[] CreateHeader(Int32 dataLength, Object obj)
        {
            Byte[] headerBytes = null;
            
            if (obj is MODBusRequest)
            {
                var mod = (MODBusRequest)obj;
                downloading = mod.Read && mod.Type == HardwareLayout.Function.Registers && mod.Quantity == 512;

                Byte? functionCode = null;
                // Look for specific supported commands we need
               
                if (mod.Read)
                {
                    switch (mod.Type)
                    {
                        case HardwareLayout.Function.DiscreteInputs:
                            functionCode = 2;
                            break;
                        case HardwareLayout.Function.Coils:
                            functionCode = 1;
                            break;
                        case HardwareLayout.Function.HoldingRegisters:
                            functionCode = 3;
                            break;
                        case HardwareLayout.Function.Registers:
                            functionCode = 4;
                            break;
                    }
                }
                
                // If not supported, we will just exit; writes take their function code from
                // MODPDU.
                if (functionCode.HasValue || !mod.Read)
                {                              
                    // create the full message
                    var data = MODPDU.Create(obj, DeviceProtocol.ProtocolType.MODBus);
                    // The length field is the length of the MODPDU output. For example, 6 bytes
                    // gives header bytes 0x00 and 0x06.
                    var bytesLow = (UInt16)data.Length;
                    // The length field is all we are interested in
                    List<Byte> header = new List<byte>
                    {
                        // MSB - transaction id 
                        (Byte)(mod.TransactionID >> 8),
                        // LSB - transaction id 
                        (Byte)(mod.TransactionID & 0xff),
                        // bytes 3 & 4 are always 0 for now
                        0x00,
                        0x00,
                        (Byte)(bytesLow >> 8),
                        (Byte)(bytesLow & 0xff),
                    };
                    header.AddRange(data);
                    headerBytes = header.ToArray();
                }
            }

            return headerBytes;
        }

        protected override int HeaderLength { get { return ModBusHeaderRxLength; } }

        protected override int ProcessHeader()
        {
            // Body length taken from big-endian header bytes 4 and 5. For example, 0x00 and 0x06
            // give 6 bytes to read after the header.
            return (base.HeaderBytes[4] << 8) | base.HeaderBytes[5];
        }

        #endregion
    }
}
