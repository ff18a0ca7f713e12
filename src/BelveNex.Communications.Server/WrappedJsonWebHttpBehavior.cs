/*
 * Changes how the REST endpoint's wrapped operations and text faults reach the wire. The behaviour
 * swaps in WrappedJsonFormatter only for operations whose WebInvoke body style asks for wrapping,
 * and leaves every other operation to the base formatters. It also adds TextFaultHandler to the
 * dispatcher. Both the formatter's replies and the handler's faults are built by JsonMessage,
 * which holds a writer callback in a JsonBodyWriter and marks the message for the JSON encoder
 * with an HTTP status and content type.
 */
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml;

namespace BelveNex.Communications.Server
{
    /// <summary>
    /// The WebHttpBehavior of the REST endpoint. An operation whose WebInvoke wraps its request takes a JSON object with a member
    /// for each parameter ({"SessionID":"...","FolderID":"..."}); one that wraps its response too answers a JSON object with
    /// its result and its out parameters ({"GetOutputMessagesResult":[...],"LastIndexReturned":3}). Mono's own formatter reads
    /// only the first member of a wrapped request and writes no out parameter, so these bodies are read and written here.
    /// A fault with a text (FaultException&lt;String&gt;) answers HTTP 500 with the text as a JSON string.
    /// </summary>
    public class WrappedJsonWebHttpBehavior : WebHttpBehavior
    {
        #region Formatters

        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            // Wrapped counts for both directions, so a Wrapped operation gets this formatter for
            // its request and its reply.
            if (IsWrapped(operationDescription, WebMessageBodyStyle.WrappedRequest))
                return new WrappedJsonFormatter(operationDescription);
            return base.GetRequestDispatchFormatter(operationDescription, endpoint);
        }

        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            if (IsWrapped(operationDescription, WebMessageBodyStyle.WrappedResponse))
                return new WrappedJsonFormatter(operationDescription);
            return base.GetReplyDispatchFormatter(operationDescription, endpoint);
        }

        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            base.AddServerErrorHandlers(endpoint, endpointDispatcher);
            // This is added after the base behaviour's handlers. It changes only faults that carry
            // a text.
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new TextFaultHandler());
        }

        private static Boolean IsWrapped(OperationDescription Operation, WebMessageBodyStyle Style)
        {
            WebInvokeAttribute anAttribute = Operation.Behaviors.Find<WebInvokeAttribute>();
            // An operation with no WebInvoke, such as one marked WebGet, is never treated as
            // wrapped here.
            return anAttribute != null && (anAttribute.BodyStyle == Style || anAttribute.BodyStyle == WebMessageBodyStyle.Wrapped);
        }

        /// <summary>
        /// a JSON body for the REST client: the object Write writes, with the content type of JSON
        /// </summary>
        private static Message JsonMessage(Action<XmlDictionaryWriter> Write, HttpStatusCode Status)
        {
            Message aMessage = Message.CreateMessage(MessageVersion.None, null, new JsonBodyWriter(Write));
            // Without this property the encoder would not write the XML written by the body as
            // JSON.
            aMessage.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            HttpResponseMessageProperty aResponse = new HttpResponseMessageProperty();
            aResponse.StatusCode = Status;
            aResponse.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            aMessage.Properties.Add(HttpResponseMessageProperty.Name, aResponse);
            return aMessage;
        }

        #endregion Formatters

        #region Classes

        private class WrappedJsonFormatter : IDispatchMessageFormatter
        {
            private readonly OperationDescription m_Operation;

            public WrappedJsonFormatter(OperationDescription Operation)
            {
                m_Operation = Operation;
            }

            public void DeserializeRequest(Message message, Object[] parameters)
            {
                MessagePartDescriptionCollection aParts = m_Operation.Messages[0].Body.Parts;
                XmlDictionaryReader aReader = message.GetReaderAtBodyContents();
                // The JSON reader shows the request object as an element named root, with one
                // child element for each member.
                aReader.ReadStartElement("root");
                while (aReader.MoveToContent() == XmlNodeType.Element)
                {
                    // A member is matched to a parameter by exact, case-sensitive name, searching
                    // the parts from last to first. For {"FolderID":"f","SessionID":"s"} with
                    // parts SessionID and FolderID, "f" goes to index 1 and "s" to index 0, so
                    // member order does not matter.
                    Int32 anIndex = aParts.Count - 1;
                    while (anIndex >= 0 && aParts[anIndex].Name != aReader.LocalName)
                        anIndex--;
                    // An unknown member is skipped, and a parameter with no member keeps whatever
                    // the array held. If a member repeats, its last value wins.
                    if (anIndex < 0)
                        aReader.Skip();
                    else
                        parameters[anIndex] = new DataContractJsonSerializer(aParts[anIndex].Type, aParts[anIndex].Name).ReadObject(aReader, false);
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, Object[] parameters, Object result)
            {
                // This is the reply's body. Its parts are the out parameters, and parameters[i]
                // holds the value of part i.
                MessageBodyDescription aBody = m_Operation.Messages[1].Body;
                return JsonMessage(aWriter =>
                {
                    aWriter.WriteStartElement("root");
                    aWriter.WriteAttributeString("type", "object");
                    // A void operation writes no result member. Only its out parameters are
                    // written, each under its part name.
                    if (aBody.ReturnValue.Type != typeof(void))
                        new DataContractJsonSerializer(aBody.ReturnValue.Type, aBody.ReturnValue.Name).WriteObject(aWriter, result);
                    for (Int32 i = 0; i < aBody.Parts.Count; i++)
                        new DataContractJsonSerializer(aBody.Parts[i].Type, aBody.Parts[i].Name).WriteObject(aWriter, parameters[i]);
                    aWriter.WriteEndElement();
                }, HttpStatusCode.OK);
            }
        }

        private class TextFaultHandler : IErrorHandler
        {
            public Boolean HandleError(Exception error)
            {
                // The error is not marked as handled.
                return false;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                // Any other exception keeps the fault it was given.
                FaultException<String> aFault = error as FaultException<String>;
                if (aFault != null)
                    fault = JsonMessage(aWriter => new DataContractJsonSerializer(typeof(String)).WriteObject(aWriter, aFault.Detail), HttpStatusCode.InternalServerError);
            }
        }

        private class JsonBodyWriter : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> m_Write;

            /// <summary>
            /// True marks the body as buffered.
            /// </summary>
            public JsonBodyWriter(Action<XmlDictionaryWriter> Write) : base(true)
            {
                m_Write = Write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                // The callback runs each time the body is written, and writes the whole body.
                m_Write(writer);
            }
        }

        #endregion Classes
    }
}
