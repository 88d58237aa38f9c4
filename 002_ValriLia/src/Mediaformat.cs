using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ValriLia
{
    /// <summary>
    /// What ffprobe tells of a media file ("-print_format json -show_format -show_streams"), read
    /// with Helps.GetOjectFromJson: the streams and the container format. ffprobe writes
    /// durations, rates and sizes in bytes as strings; MediaResource reads them as numbers.
    /// </summary>
    [DataContract]
    public class Mediaformat
    {
        [DataMember]
        public List<MediaStreamInfo> streams { get; set; }

        [DataMember]
        public MediaFormatInfo format { get; set; }
    }

    /// <summary>One stream of the file, as ffprobe lists it.</summary>
    [DataContract]
    public class MediaStreamInfo
    {
        [DataMember]
        public int index { get; set; }

        [DataMember]
        public string codec_name { get; set; }

        /// <summary>"video", "audio", "subtitle", "data" ...</summary>
        [DataMember]
        public string codec_type { get; set; }

        [DataMember]
        public int width { get; set; }

        [DataMember]
        public int height { get; set; }

        /// <summary>The frame rate as a fraction, e.g. "25/1" or "30000/1001".</summary>
        [DataMember]
        public string r_frame_rate { get; set; }

        [DataMember]
        public string avg_frame_rate { get; set; }

        /// <summary>Seconds, e.g. "10.000000"; absent for some containers.</summary>
        [DataMember]
        public string duration { get; set; }
    }

    /// <summary>The container part of ffprobe's answer.</summary>
    [DataContract]
    public class MediaFormatInfo
    {
        [DataMember]
        public string filename { get; set; }

        [DataMember]
        public int nb_streams { get; set; }

        /// <summary>e.g. "mov,mp4,m4a,3gp,3g2,mj2", "webp_pipe".</summary>
        [DataMember]
        public string format_name { get; set; }

        /// <summary>Seconds, e.g. "10.000000".</summary>
        [DataMember]
        public string duration { get; set; }

        [DataMember]
        public string size { get; set; }

        [DataMember]
        public string bit_rate { get; set; }
    }
}
