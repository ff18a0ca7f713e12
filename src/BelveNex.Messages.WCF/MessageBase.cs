using System;

namespace BelveNex.Messages.WCF
{
    #region MessageBase

    /// <summary>
    /// Base of every message passed between the server and its clients.
    /// </summary>
    public class MessageBase
    {
        /// <summary>
        /// Creates a message with a new ID, stamped with the current UTC time.
        /// </summary>
        public MessageBase()
        {
            MessageID = Guid.NewGuid().ToString();
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// The ID of the message (a response carries the ID of its request).
        /// </summary>
        public String MessageID { get; set; }

        /// <summary>
        /// The ID of the connection the message belongs to.
        /// </summary>
        public String ConnectionID { get; set; }

        /// <summary>
        /// When the message was made (UTC).
        /// </summary>
        public DateTime Timestamp { get; set; }
    }

    #endregion MessageBase

    #region RequestMessageBase

    /// <summary>
    /// Base of every request message.
    /// </summary>
    public class RequestMessageBase : MessageBase
    {
        /// <summary>
        /// The ID of the session the request is made in (given by the open session response).
        /// </summary>
        public String SessionID { get; set; }
    }

    #endregion RequestMessageBase

    #region ResponseMessageBase

    /// <summary>
    /// Base of every response message.
    /// </summary>
    public class ResponseMessageBase : MessageBase
    {
        /// <summary>
        /// True when the request was carried out.
        /// </summary>
        public Boolean ResponseResult { get; set; }

        /// <summary>
        /// The kind of outcome.
        /// </summary>
        public ResponseResultTypes ResponseResultType { get; set; }

        /// <summary>
        /// What went wrong, for the user to read.
        /// </summary>
        public String ResponseErrorText { get; set; }
    }

    #endregion ResponseMessageBase
}
