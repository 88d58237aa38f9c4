/*
 * Carries an integer code plus message, time and data strings as settable properties.
 */
namespace Quarafen.ImageEditor
{
    public class APIJsonMessage
    {
        public int code { get; set; }
        public string msg { get; set; }
        public string time { get; set; }
        public string data { get; set; }
    }
}
