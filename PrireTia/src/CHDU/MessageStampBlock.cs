/*
 * Wraps one raw block read from the CHDU: its id, message type, position within its message, and
 * the stamp parsed from its data, all set once in the constructor. StartBlockId and
 * GetUniqueBlockIdentifier derive from these a key shared by the whole message.
 */
namespace PrireTia.CHDU
{
    public class MessageStampBlock
    {
        public MessageStampBlock(ChduBlockData blockData)
        {
            SetBlockId(blockData.ID);
            SetMessageType(blockData.BlockIndex.MessageType);
            SetMessageBlockNumber(blockData.BlockIndex.BlockNumber);
            // Stamp is null when the data starts with neither '<' nor '~', or when it does not
            // parse.
            SetMessageStamp(MessageStamp.CreateMessageStamp(blockData.Data));
        }

        private long _blockId;

        public long BlockId
        {
            get
            {
                return _blockId;
            }
        }

        void SetBlockId(long id)
        {
            _blockId = id;
        }

        /// <summary>
        /// With consecutive block ids and MessageBlockNumber counted from 1, this is the id of the
        /// message's first block: block 120 as number 3 gives 118.
        /// </summary>
        public long StartBlockId
        {
            get
            {
                return BlockId - MessageBlockNumber + 1;
            }
        }

        long _messageBlockNumber;
        public int MessageBlockNumber
        {
            get
            {
                return (int)_messageBlockNumber;
            }
        }

        void SetMessageBlockNumber(int messageBlockNumber)
        {
            _messageBlockNumber = messageBlockNumber;
        }

        EMessageType _messageType;
        public EMessageType MessageType
        {
            get
            {
                return _messageType;
            }
        }

        void SetMessageType(EMessageType messageType)
        {
            _messageType = messageType;
        }

        MessageStamp _stamp;
        public MessageStamp Stamp
        {
            get
            {
                return _stamp;
            }
        }

        void SetMessageStamp(MessageStamp stamp)
        {
            _stamp = stamp;
        }

        /// <summary>
        /// Quick mode uses the fiscal id and normal mode the serial number, followed by '~' and
        /// StartBlockId, so every block of one message yields the same key. A null driver gives
        /// empty text.
        /// </summary>
        public string GetUniqueBlockIdentifier(ChduDriver driver, bool quick)
        {
            if (driver != null)
            {
                if (quick)
                    return driver.GetOnlyFiscalID() + MessageStamp.TOKEN_SEPARATOR.ToString() + StartBlockId;
                
                return driver.GetSerialNumber() + MessageStamp.TOKEN_SEPARATOR.ToString() + StartBlockId;
            }
            return string.Empty;
        }
    }
}
