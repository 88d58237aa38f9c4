// Part of the stand-in for the site's WCF services: reads a call and writes its answer in the proxies' binding
// (SOAP 1.2 with WS-Addressing in binary message encoding over HTTP, as WcfFactory builds it), with System.ServiceModel's
// own encoder. An operation's parameters are the body's child elements; its answer is <Op>Response/<Op>Result.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Channels;
using System.Xml.Linq;

namespace ValriLia.Server
{
    class SoapCall
    {
        static readonly MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;
        readonly Message message;

        public SoapCall(HttpListenerRequest request, byte[] body)
        {
            RemoteAddress = request.RemoteEndPoint.Address.ToString();
            message = encoder.ReadMessage(new MemoryStream(body), int.MaxValue, request.ContentType);
            string action = message.Headers.Action ?? "";
            Operation = action.Substring(action.LastIndexOf('/') + 1);
            if (message.IsEmpty) { Body = new XElement("empty"); return; }
            var reader = message.GetReaderAtBodyContents();
            reader.MoveToContent();
            Body = (XElement)XNode.ReadFrom(reader);
        }

        public string Operation { get; private set; }
        public string RemoteAddress { get; private set; }
        public XElement Body { get; private set; }

        public XElement Parameter(string name) { return Body.Elements().FirstOrDefault(e => e.Name.LocalName == name); }
        public string Text(string name) { var e = Parameter(name); return e == null ? null : e.Value; }
        public byte[] Bytes(string name) { var t = Text(name); return string.IsNullOrEmpty(t) ? new byte[0] : Convert.FromBase64String(t); }

        /// <summary>Sends the answer; result null for an operation that returns nothing, elements for a data contract's members.</summary>
        public void Reply(HttpListenerResponse response, object result)
        {
            XNamespace ns = Body.Name.Namespace;
            var content = new XElement(ns + (Operation + "Response"));
            if (result != null) content.Add(new XElement(ns + (Operation + "Result"), result is bool ? ((bool)result ? "true" : "false") : result));
            var reply = Message.CreateMessage(message.Version, message.Headers.Action + "Response", content.CreateReader());
            if (message.Headers.MessageId != null) reply.Headers.RelatesTo = message.Headers.MessageId;
            using (var ms = new MemoryStream())
            {
                encoder.WriteMessage(reply, ms);
                LocalServer.Send(response, 200, encoder.ContentType, ms.ToArray());
            }
        }
    }
}
