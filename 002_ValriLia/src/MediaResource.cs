using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// An audio or video resource. ID is the name of its thumbnail ("guid.png") in the
    /// MediaResource folder; the media file beside it has the same name with Ext
    /// (MediaFileName). What the file holds (streams, size, durations, frame rate) is read from
    /// ffprobe's answer (Mediaformat).
    /// </summary>
    [DataContract]
    public class MediaResource : BaseViewModel, IResource
    {
        double width = 100, height = 100;
        List<CutMediaInfo> usedto = new List<CutMediaInfo>();
        BitmapSource image;

        /// <summary>
        /// A local media file: fileName is its thumbnail's name, ext the media file's extension
        /// (".mp4", ".aac" ...), mediaformat what ffprobe found in it. The thumbnail, when it is
        /// already stored, becomes Image.
        /// </summary>
        public MediaResource(string fileName, string ext, Mediaformat mediaformat)
        {
            IsLocal = true;
            UserName = WebContext.Current.User.Name;
            ID = fileName;
            Ext = ext;

            List<MediaStreamInfo> streams = mediaformat != null && mediaformat.streams != null ? mediaformat.streams : new List<MediaStreamInfo>();
            MediaStreamInfo video = streams.FirstOrDefault(p => IsType(p, "video"));
            MediaStreamInfo audio = streams.FirstOrDefault(p => IsType(p, "audio"));
            HasV = video != null;
            HasA = audio != null;

            double duration = mediaformat != null && mediaformat.format != null ? Seconds(mediaformat.format.duration) : 0;
            if (duration <= 0 && streams.Count > 0)
            {
                duration = streams.Max(p => Seconds(p.duration));
            }
            Duration = duration;

            if (video != null)
            {
                if (video.width > 0 && video.height > 0)
                {
                    Width = video.width;
                    Height = video.height;
                }
                VCodecName = video.codec_name ?? "";
                double vd = Seconds(video.duration);
                VDuration = vd > 0 ? vd : duration;
                double rate = Rate(video.r_frame_rate);
                if (rate <= 0)
                {
                    rate = Rate(video.avg_frame_rate);
                }
                FrameRate = (int)Math.Round(rate);
            }
            else
            {
                VCodecName = "";
            }
            if (audio != null)
            {
                double ad = Seconds(audio.duration);
                ADuration = ad > 0 ? ad : duration;
            }

            try
            {
                using (Stream thumb = LoadUtils.GetFileFromStoree(ID, "MediaResource"))
                {
                    if (thumb != null)
                    {
                        BitmapImage bi = new BitmapImage();
                        bi.SetSource(thumb);
                        image = bi;
                    }
                }
            }
            catch
            {
                // No thumbnail yet: Image stays empty until one is loaded.
            }
        }

        /// <summary>
        /// A server-side record: it keeps the stored size and owner, loads nothing and is marked
        /// not local.
        /// </summary>
        public MediaResource(ResourceData rd)
        {
            ID = rd.ID;
            UserName = rd.UserName;
            Width = rd.Width;
            Height = rd.Height;
            IsLocal = false;
        }

        static bool IsType(MediaStreamInfo stream, string type)
        {
            return stream != null && stream.codec_type != null && stream.codec_type.ToLower() == type;
        }

        /// <summary>ffprobe's seconds ("10.000000"); 0 when absent or unreadable.</summary>
        static double Seconds(string text)
        {
            double value;
            if (!string.IsNullOrEmpty(text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>A rate written as "num/den" ("30000/1001") or as a number; 0 when unreadable.</summary>
        static double Rate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            string[] parts = text.Split('/');
            double num = Seconds(parts[0]);
            if (parts.Length < 2)
            {
                return num;
            }
            double den = Seconds(parts[1]);
            return den > 0 ? num / den : 0;
        }

        public bool IsAuthor
        {
            get
            {
                // An empty owner name means anyone counts as author.
                return (this.UserName == WebContext.Current.User.Name || this.UserName == "");
            }
        }

        public Visibility ShowSet
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        public Visibility ShowUpload
        {
            get
            {
                // Upload shows only for local media and the listed uploader or resource roles.
                if ((WebContext.Current.User.IsInRole("BaseUploader") || WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && IsLocal)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        [DataMember]
        public bool IsLocal { get; set; }

        [DataMember]
        public string UserName { get; set; }

        /// <summary>The thumbnail's file name, e.g. "guid.png".</summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>The media file's extension, with its dot.</summary>
        [DataMember]
        public string Ext { get; set; }

        /// <summary>The media file's name: the ID's name part with Ext.</summary>
        public string MediaFileName
        {
            get
            {
                return ID == null ? null : ID.Split('.').First() + Ext;
            }
        }

        [DataMember]
        public bool HasV { get; set; }

        [DataMember]
        public bool HasA { get; set; }

        /// <summary>The whole file's length in seconds.</summary>
        [DataMember]
        public double Duration { get; set; }

        /// <summary>The video stream's length in seconds.</summary>
        [DataMember]
        public double VDuration { get; set; }

        /// <summary>The audio stream's length in seconds.</summary>
        [DataMember]
        public double ADuration { get; set; }

        /// <summary>Frames per second of the video, rounded; 0 without video.</summary>
        [DataMember]
        public int FrameRate { get; set; }

        [DataMember]
        public string VCodecName { get; set; }

        public int UserCount { get; set; }

        /// <summary>The video's size in pixels; 100 by 100 for sound only.</summary>
        [DataMember]
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                RaisePropertyChanged("Width");
            }
        }

        [DataMember]
        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                RaisePropertyChanged("Height");
            }
        }

        /// <summary>The thumbnail (a frame of the video, or the sound picture).</summary>
        public BitmapSource Image
        {
            get
            {
                return image;
            }
            set
            {
                if (image != value)
                {
                    image = value;
                    RaisePropertyChanged("Image");
                }
            }
        }

        /// <summary>Duplicates are ignored.</summary>
        public void AddUsedtolist(CutMediaInfo cb)
        {
            if (usedto == null)
            {
                usedto = new List<CutMediaInfo>();
            }
            if (!usedto.Contains(cb))
            {
                usedto.Add(cb);
            }
        }
    }
}
