/*
 * Carries error details across WCF as a data contract, and each new instance gets a default
 * ErrorCode.
 */
using System.Runtime.Serialization;

namespace ValriLia.Web.QuarafenException
{
    /// <summary>
    /// This is the fault payload sent over WCF. Every member but Exception is serialized.
    /// </summary>
    [DataContract]
    public class FaultMessage
    {
        public FaultMessage()
        {
            // Millisecond runs from 0 to 999, so the default code falls between 1000 and 1999; it
            // follows the clock, so two faults can share a code.
            ErrorCode = System.DateTime.Now.Millisecond + 1000;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string ExceptionType { get; set; }

        [DataMember]
        public string Track { get; set; }

        [DataMember]
        public string GuidName { get; set; }

        [DataMember]
        public string IsBroken { get; set; }

        [DataMember]
        public string Version { get; set; }

        public System.Exception Exception { get; set; }
    }
}
