/*
 * Base message type holding an identifier and a MessageTypes value. Its device, protocol, session
 * and channel-info slots are private to the class.
 */
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;

namespace OBRAZO.Messages
{
    /// <summary>
    /// Base Class for Messages
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Message Identifier
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Message Type
        /// </summary>
        public MessageTypes Type { get; set; }

        /// <summary>
        /// Because these four are private, code outside Message cannot read or set them, including
        /// derived classes.
        /// </summary>
        private DeviceInfo DeviceInfo { get; set; }
        private CompleteProtocol CompleteProtocol { get; set; }
        private StimulatorSession StimulatorSession { get; set; }
        private PeriodicUpdateStimulatorInfo StimulatorInfo { get; set; }
    }


}
