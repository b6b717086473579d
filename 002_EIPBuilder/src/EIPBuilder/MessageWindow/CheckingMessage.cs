namespace EIPBuilder.MessageWindow
{
    /// <summary>
    /// CheckingMessage class, this class use to display programming message in message window.
    /// </summary>
    public class CheckingMessage
    {
        #region Members
        /// <summary>
        /// Message type enumuration, error/warning/information.
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// The numeric values are written as text into the Type column and compared there, so
            /// reordering these members changes what existing rows hold.
            /// </summary>
            Error,
            Warning,
            Information,
        }

        /// <summary>
        /// Checking Message owner.
        /// </summary>
        public ICheckingMsg_Observer Owner { get; set; }

        /// <summary>
        /// Checking message type, error/warning/information.
        /// </summary>
        public MessageType MsgType { get; set; }

        /// <summary>
        /// Message description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Message location, where ever file's name.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Messge category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Message Hint.
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// Message tag.
        /// </summary>
        public string Tag { get; set; }
        #endregion

        #region CTOR
        public CheckingMessage()
        {

        }
        #endregion
    }
}
