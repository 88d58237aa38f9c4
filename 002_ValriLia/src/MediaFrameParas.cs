/*
 * Builds the ffmpeg command-line argument strings that turn the pages in MediaPapers into one
 * audio track and one video file per page. GetAParas starts from a silent base input. It delays
 * each audio-bearing frame, and each page background sound, by joining it to a silent lead-in, and
 * mixes everything with amix into an AAC file. GetParas uses each page's first frame as the base
 * layer [0L] and overlays the other non-audio-only frames onto it in list order. When content sits
 * at negative positions it enlarges the canvas and crops it back at the end. Both methods share
 * the CurrentI and currentlayname fields. GetParas writes back into the MediaFrame objects
 * (CalCuteDuration, X, Y, Width, Height), so later steps and later reads see the adjusted values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriLia.Model.Animation;
using System.Windows;

namespace ValriLia
{
    // 整个素材片段合成的格式
    public partial class MediaFrameParas
    {
        /// <summary>
        /// 保存称为素材片段的文件名称
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// In GetParas this counts ffmpeg inputs within one page; it is reset to -1 per page so the
        /// first counted frame becomes input 0.
        /// </summary>
        private int CurrentI = -1;  // 当前指令位置
        private int Currenta = -1;  // 当前指令位置
        /// <summary>
        /// Filter label of the layer being built, such as "0L" or "3L"; it is overwritten for every
        /// frame and passed on to makeoverlayxy.
        /// </summary>
        private string currentlayname = "";  // 当前指令位置

        /// <summary>
        /// Starts with an empty page list; pages and their frames are added afterwards.
        /// </summary>
        public MediaFrameParas(int _MediaWidth, int _MediaHeight, string filename)
        {
            MediaWidth = _MediaWidth;
            MediaHeight = _MediaHeight;
            Currenta = -1;
            Filename = filename;
            MediaPapers = new List<MediaPaper>();
        }

        /// <summary>
        /// Returns one full argument string: all inputs, then a -filter_complex graph, then AAC
        /// options and the quoted output path. Each audio track N uses input 2N+1 for its silent
        /// lead-in and input 2N+2 for the media itself.
        /// </summary>
        public string GetAParas(string filepath)
        {
            // 背景音乐合成指令
            string aparas = "";
            // 声音出现的时间
            double AllDuration = 0;
            // 显示音频是否为静音wav文件
            string wavfilepath = " ";

            // Length of the whole timeline. It is raised to 0.1 when zero so the base silence and
            // the final -t never get a zero length.
            double AllTotalDuration = MediaPapers.Sum(p => p.CalCuteDurationPlus);
            if (AllTotalDuration == 0)
            {
                AllTotalDuration = 0.1;
            }
            // Input 0 is silence as long as the whole timeline; it is mixed in as "[0]" so the
            // output always has audio of full length.
            wavfilepath = string.Format(" -f lavfi  -t {0} -i anullsrc=channel_layout=stereo:sample_rate=44100 ", AllTotalDuration);
            // Collects the label of every finished track for the final amix.
            string combinestring = "[0]";
            int AudioCount = 0;
            // 处理每一页的应用
            foreach (MediaPaper p in MediaPapers)
            {
                int count = p.Frames.Count;
                foreach (MediaFrame _mf in p.Frames.Where(g => g.HasA))
                {
                    currentlayname = AudioCount + "L";
                    // 循环播放
                    string loop = string.Format(" -ss {0} -t {1} {2} ", 0, _mf.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? p.CalCuteDurationPlus - _mf.StartAnimation.SkipTime : _mf.ACalCuteDuration - _mf.StartAnimation.SkipTime, _mf.IsReplayChild ? " -stream_loop -1 " : "");
                    // Media is cut to the page length minus the skip time when the frame ends with
                    // its parent, otherwise to its own audio length minus the skip time;
                    // IsReplayChild loops it endlessly before the cut.
                    string paras = string.Format(" {0} -i \"{1}\"", loop, _mf.FilePath);
                    string speedparas = "";
                    if (_mf.Setpts != 0 && _mf.Setpts != 1)
                    {
                        // atempo gets the inverse of Setpts, clamped to 0.51..1.99: Setpts 0.8
                        // gives 1.25, Setpts 0.5 gives 1.99, Setpts 2 gives 0.51.
                        double speed = Math.Min(1 / _mf.Setpts,1.99);//语速
                        speed = Math.Max(0.51, speed);//最低 0.5倍速
                        speedparas += string.Format(",atempo={0}", speed);
                    }
                    // The lead-in is the elapsed time of earlier pages plus the frame's skip time.
                    // For example, after a 5 s page with a 2 s skip, 7 s of silence is joined in
                    // front of the volume-adjusted track. For the first audio track that gives
                    // inputs 1 and 2 and the label aa2.
                    if (_mf.StartAnimation.SkipTime + AllDuration != 0)//SkipTime
                    {
                        // 静音WAV不定长的按秒数叠加，静音wav文件的指令位置
                        wavfilepath += string.Format(" -f lavfi  -t {0} -i anullsrc=channel_layout=stereo:sample_rate=44100 ",
                            AllDuration + _mf.StartAnimation.SkipTime) + paras;
                        // tempO=wav+urlFilePath
                        // 输出音频格式，现在amix+Concat
                        aparas += string.Format("[{0}:a]volume={2}{3}[av{0}];[{1}:a][av{0}]concat=2:v=0:a=1[aa{0}];", AudioCount * 2 + 2, AudioCount * 2 + 1, _mf.volume, speedparas);
                        combinestring += string.Format("[aa{0}]", AudioCount * 2 + 2);
                    }
                    else
                    {
                        // 输入带静音出点的URL临时文件
                        wavfilepath += string.Format(" -f lavfi  -t {0} -i anullsrc=channel_layout=stereo:sample_rate=44100 ",
                          AllDuration + _mf.StartAnimation.SkipTime) + paras;
                        // The lead-in is zero here, but a silent input of length 0 was still added
                        // above, so each track keeps its input pair and the 2N+1/2N+2 numbering
                        // holds.
                        aparas += string.Format("[{0}:a]volume={2}{3}[aa{0}];", AudioCount * 2 + 2, AudioCount * 2 + 1, _mf.volume, speedparas);
                        combinestring += string.Format("[aa{0}]", AudioCount * 2 + 2);
                    }
                    AudioCount++;
                }
                // MP3转BGM
                if (p.BGSoundFilePath != null && p.BGSoundFilePath != "")
                {
                    // Position of this page, so the loop below can look at the pages after it.
                    int pag = MediaPapers.IndexOf(p);
                    // 剩余的页面的长度
                    double tempallDuration = AllDuration + p.CalCuteDurationPlus;
                    // The length grows over each following page until one with its own background
                    // sound is reached.
                    if (p.IsPlayAllTime)
                    {
                        // 如果循环到结束
                        for (int l = pag + 1; l < MediaPapers.Count; l++)
                        {
                            MediaPaper old = MediaPapers[l];
                            if (old.BGSoundFilePath != null && old.BGSoundFilePath != "")
                            {
                                // 设置了背景音乐
                                break;
                            }
                            tempallDuration += old.CalCuteDurationPlus;
                        }
                    }
                    if (tempallDuration > 0)
                    {
                        // AutoLoop repeats the background file so it can fill tempallDuration.
                        string loop = string.Format(" -ss {0} -t {1} {2} ", 0, tempallDuration, p.AutoLoop ? " -stream_loop -1 " : "");
                        string paras = string.Format(" {0} -i \"{1}\"", loop, p.BGSoundFilePath);

                        // Pages after the first get a silent lead-in equal to the elapsed time,
                        // using the same concat pattern as frame audio.
                        if (AllDuration != 0)//SkipTime
                        {
                            // 静音WAV不定长的按秒数叠加，静音wav文件的指令位置
                            wavfilepath += string.Format(" -f lavfi  -t {0} -i anullsrc=channel_layout=stereo:sample_rate=44100 ",
                                AllDuration) + paras;
                            // tempO=wav+urlFilePath
                            // 输出音频格式，现在amix+Concat
                            aparas += string.Format("[{0}:a]volume={2}[av{0}];[{1}:a][av{0}]concat=2:v=0:a=1[aa{0}];", AudioCount * 2 + 2, AudioCount * 2 + 1, p.volume);
                            combinestring += string.Format("[aa{0}]", AudioCount * 2 + 2);
                            AudioCount++;
                        }
                        else
                        {
                            // 输入带静音出点的URL临时文件
                            wavfilepath += string.Format(" -f lavfi  -t {0} -i anullsrc=channel_layout=stereo:sample_rate=44100 ",
                              AllDuration) + paras;
                            // On the first page the background gets a zero-length silent input
                            // too, only to keep the input numbering.
                            aparas += string.Format("[{0}:a]volume={2}[aa{0}];", AudioCount * 2 + 2, AudioCount * 2 + 1, p.volume);
                            combinestring += string.Format("[aa{0}]", AudioCount * 2 + 2);
                            AudioCount++;
                        }
                    }
                }
                // 下加1个页面的时间长度
                AllDuration += p.CalCuteDurationPlus;
            }

            // The count includes the base silence: for example, two tracks give amix=inputs=3.
            combinestring += string.Format("amix=inputs={0}", AudioCount + 1);

            aparas += combinestring;
            // The graph is wrapped in quotes so its semicolons and brackets reach ffmpeg as one
            // argument.
            aparas = string.Format(" -filter_complex \"{0}\"", aparas);
            string mapParas = string.Format(" -acodec aac -t {0} ", AllTotalDuration);
            // The silence inputs come first, then the graph, then the codec and the output length.
            return wavfilepath + aparas + mapParas + "\"" + filepath + "\"";
        }


        /// <summary>
        /// 获取所有素材片段参数
        /// </summary>
        public List<string> GetParas(string format,bool isfolder,List<string> prestrings)
        {
            // One command string per page, in page order.
            List<string> stringlist = new List<string>();
          
            // 处理每一页的应用
            foreach (MediaPaper p in MediaPapers)
            {
                CurrentI = -1;

                string _paras = "";
                // A GIF request is rendered as a .mov file.
                if (format == ".gif")
                {
                    _paras = MainPage.mettshort + p.GuidName + ".mov";
                }
                else
                {
                    _paras = MainPage.mettshort + p.GuidName + format;
                }
                string paras = " ";
                // 视频流
                string tempV = "";
                int count = MediaPapers.Count;
                double totalDuration = 0.1;

                int idex = 0;

                int H_A_count = 0;

                int count2 = p.Frames.Count;
                // Audio-only frames are left out; frames with video, or with neither flag set,
                // become video inputs.
                foreach (MediaFrame _f in p.Frames.Where(g => g.HasV || !g.HasA))
                {
                    bool isMask = true;
                    CurrentI++;
                    currentlayname = CurrentI + "L";
                    string tempO = " ";

                    int index = p.Frames.IndexOf(_f);

                    // The check uses the frame's position in the full Frames list. The frame at
                    // position 0 is the base layer, held as a still image for the longer of the
                    // page's Duration and CalCuteDurationPlus.
                    if (index == 0)
                    {
                        tempO += string.Format(" -i \"{0}\"", _f.FilePath);
                        tempO = " -loop 1 -t " + Math.Max(p.Duration, p.CalCuteDurationPlus) + tempO;

                        // A negative minimum position means content lies left of or above the
                        // page. A transparent canvas is widened by that offset and the base is
                        // placed at the offset. For example, MinPosition (-20,-10) on a 640x360
                        // page gives a 660x370 canvas with the base at 20:10.
                        if (p.MinPositionforMp4.X < 0 || p.MinPositionforMp4.Y < 0)
                        {
                            tempV += string.Format("color=0x00000000:s={0}x{1}:d={2},format=bgra[nullbg];", p.Width + (int)-p.MinPositionforMp4.X, p.Height + (int)-p.MinPositionforMp4.Y, p.CalCuteDurationPlus);
                            tempV += string.Format("[nullbg][0]overlay={0}:{1}[0L];", (int)-p.MinPositionforMp4.X, (int)-p.MinPositionforMp4.Y, p.CalCuteDurationPlus);
                        }
                        else
                        {
                            // Without negative offsets the base is only scaled to the page size.
                            tempV += string.Format("[0]scale={0}:{1}[0L];", p.Width, p.Height);
                        }
                    }
                    else
                    {
                        // 循环播放                                                     
                        string loop = string.Format(" -ss {0} -t {1} {2} ", 0, _f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? p.CalCuteDurationPlus - _f.StartAnimation.SkipTime : _f.CalCuteDuration - _f.StartAnimation.SkipTime, _f.IsReplayChild ? " -stream_loop -1 " : "");
                        if (_f.Setpts != 0 && _f.Setpts != 1)
                        {
                            if (_f.EndAnimation.StartCondition != StartConditionEnum.ParentStart)
                            {
                                // With a speed change, the clip length times (1 - Setpts) is taken
                                // off the stored duration. For example, a 10 s clip at Setpts 0.5
                                // loses 5 s. ParentStart frames are skipped here and handled in
                                // the trim below instead.
                                _f.CalCuteDuration -= (_f.ClipEndTime - _f.ClipStartTime) * (1 - _f.Setpts);
                            }
                        }

                        string tempscale = CurrentI.ToString();
                        // Chain per layer: scale to the frame size (or the page size when 0),
                        // optional blur, grayscale when ToBlack, and optional retiming. The output
                        // is labelled with currentlayname.
                        tempV += string.Format("[{0}]scale={1}:{2}{3}{4}{5}[{6}];", tempscale, _f.Width == 0 ? p.Width : _f.Width, _f.Height == 0 ? p.Height : _f.Height, _f.blurValue != 0 ? string.Format(",gblur=sigma={0}:steps=1", _f.blurValue) : "", _f.ToBlack ? ",hue=s=0" : "", _f.Setpts != 0 && _f.Setpts != 1 ? string.Format(",setpts={0}*PTS", _f.Setpts) : "", currentlayname);

                        if (_f.Setpts != 0 && _f.Setpts != 1)
                        {
                            // After setpts the stream is trimmed to the adjusted length.
                            // ParentStart frames subtract the speed reduction here, so each case
                            // removes it once.
                            tempV += string.Format("[{0}]trim=duration={1}[{0}];", currentlayname, (_f.CalCuteDuration - _f.StartAnimation.SkipTime - (_f.EndAnimation.StartCondition != StartConditionEnum.ParentStart ? 0 : (_f.ClipEndTime - _f.ClipStartTime) * (1 - _f.Setpts))));
                        }

                        //我们特意计算出具体持续多少秒，更新至CalCuteDuration.这里我考虑到了素材翻新的情况
                        if (_f.HasV)
                        {
                            // Video frames drop their own audio, which GetAParas handles.
                            tempO += string.Format(" {0} -an  -i \"{1}\" ", loop, _f.FilePath);

                            if (_f.StartAnimation.SkipTime != 0)
                            {
                                if (_f.Setpts != 0 && _f.Setpts != 1)
                                {
                                    // The delay is scaled by the speed and rounded to one decimal:
                                    // a 3 s skip at Setpts 0.5 becomes -itsoffset 6.
                                    tempO = " -itsoffset " + Math.Round(_f.StartAnimation.SkipTime / _f.Setpts, 1) + tempO;
                                }
                                else
                                {
                                    tempO = " -itsoffset " + _f.StartAnimation.SkipTime + tempO;
                                }
                            }
                            isMask = false;
                            if (_f.MaskFilePath != "")
                            {

                                // The mask path counts as a blend mask for .mov or .gif sources,
                                // or for any fade other than None or Normal; otherwise its alpha
                                // channel is merged straight into the layer.
                                isMask = _f.FilePath.ToLower().EndsWith(".mov") || _f.FilePath.ToLower().EndsWith(".gif")
                                || _f.StartAnimation.Fade != FadeEnum.None && _f.StartAnimation.Fade != FadeEnum.Normal
                                || _f.EndAnimation.Fade != FadeEnum.None && _f.EndAnimation.Fade != FadeEnum.Normal;

                                //有透明度
                               
                                if (isMask == false)  // 视频
                                {
                                    // Backslashes become slashes and colons are escaped so the
                                    // filtergraph parser does not read a drive letter as an option
                                    // separator.
                                    loop = string.Format("movie=loop=0:filename={0}", _f.MaskFilePath.Replace("\\", "/").Replace(":", "\\\\:"));
                                    tempV += string.Format("{0}[{1}];[{1}]alphaextract,scale={3}:{4}[{1}];[{2}][{1}]alphamerge[{2}];",
                     loop, currentlayname + "m", currentlayname, _f.Width, _f.Height);
                                }
                                else
                                {
                                    isMask = true;
                                    //我们特意计算出具体持续多少秒，更新至CalCuteDuration.这里我考虑到了素材翻新的情况
                                    loop = string.Format("movie=loop={1}:filename={0}",
                                        _f.MaskFilePath.Replace("\\", "/").Replace(":", "\\\\:"),
                                        (_f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? p.CalCuteDurationPlus - _f.StartAnimation.SkipTime : _f.CalCuteDuration - _f.StartAnimation.SkipTime) * 25);
                                    // The mask is looped for the layer's duration times 25, so 4 s
                                    // gives loop=100. Non-mov/gif layers get an alpha-capable
                                    // pixel format after the blend.
                                    tempV += string.Format("{0}[{1}];[{1}]scale={3}:{4}[{1}];[{2}][{1}]blend=all_expr='A':c3_expr='clip(A*B/255,0,B)'{5}[{2}];",
                     loop, currentlayname + "m", currentlayname, _f.Width, _f.Height,
                     !_f.FilePath.ToLower().EndsWith(".mov") && !_f.FilePath.ToLower().EndsWith(".gif") ? ",format=yuva444p10le" : "");
                                }
                            }

                        }
                        else
                        {
                            // checkLongTimeMake returns false, so every frame without video
                            // becomes a looped still image. Its length is the smaller of the page
                            // length and the frame length plus 0.1, and at least 0.1. For example,
                            // page 5 and frame 3 give 3.1, and page 5 and frame 10 give 5.
                            bool islongtime = checkLongTimeMake(_f,p);
                            if (islongtime)
                            {
                                string lmov2 = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + ".mov");
                                string orders = makelayermov(_f, p, isfolder, isMask, lmov2);
                                prestrings.Insert(0, orders);
                                tempO += string.Format("  -i \"{1}\" ", loop, lmov2);
                                if (_f.StartAnimation.SkipTime != 0)
                                {
                                    tempO = " -itsoffset " + _f.StartAnimation.SkipTime + tempO;
                                }

                                _f.StartAnimation.Zoom = ZoomEnum.None;
                                _f.StartAnimation.Fade = FadeEnum.None;
                                _f.EndAnimation.Zoom = ZoomEnum.None;
                                _f.EndAnimation.Fade = FadeEnum.None;
                            }
                            else
                            {
                                //素材页的播放时长可能大于具体的对象播放时长，登录至尾部
                                tempO += string.Format(" -loop 1 -t {1} -i \"{0}\" ", _f.FilePath, Math.Max(Math.Min(p.CalCuteDurationPlus,_f.CalCuteDuration + 0.1),0.1));

                            }
                        }

                        // The flips are applied before the rotation.
                        if (_f.RotateAngle != 0 || _f.IsXFlip || _f.IsYFlip)
                        {
                            if (_f.IsXFlip)
                            {
                                tempV += string.Format("[{0}]hflip[{0}];", currentlayname);
                            }
                            if (_f.IsYFlip)
                            {
                                tempV += string.Format("[{0}]vflip[{0}];", currentlayname);
                            }
                            if (_f.RotateAngle != 0)
                            {
                                // Rotation stores the rotated bounding box in the frame itself, so
                                // the overlay position and scale below use the enlarged box.
                                _f.X = (int)(_f.RotateRect.X + _f.X);
                                _f.Y = (int)(_f.RotateRect.Y + _f.Y);
                                _f.Width = (int)Math.Round(_f.RotateRect.Width, 0);
                                _f.Height = (int)Math.Round(_f.RotateRect.Height, 0);
                                // The output size is the rotated bounding box: |w·cos|+|h·sin| by
                                // |w·sin|+|h·cos|. The uncovered corners are transparent (c=none).
                                tempV += string.Format("[{0}]format=bgra,rotate='PI/180*{1}:ow=abs(iw*cos(2*PI*{1}/360))+abs(ih*sin(2*PI*{1}/360)):oh=abs(iw*sin(2*PI*{1}/360))+abs(ih*cos(2*PI*{1}/360)):c=none',scale={2}:{3}[{0}];", currentlayname, _f.RotateAngle,_f.Width, _f.Height);
                            }
                        }

                        // Frame positions are moved into the enlarged canvas's coordinates; this
                        // change is also stored on the frame.
                        if (p.MinPositionforMp4.X < 0 || p.MinPositionforMp4.Y < 0)
                        {
                            _f.X += (int)(-p.MinPositionforMp4.X);
                            _f.Y += (int)(-p.MinPositionforMp4.Y);
                        }

                        // Animated or video frames get their position expressions and extra filter
                        // from makeoverlayxy, then are overlaid onto [0L].
                        if (_f.HasSetAnimation || _f.HasV)
                        {
                            string frompng;
                            string x, y, fromfilter;
                            makeoverlayxy(_f, p, isfolder, isMask, currentlayname, out frompng, out x, out y, out fromfilter);

                            tempV += frompng;

                            if (fromfilter != "")
                            {
                                tempV += string.Format("[{0}]{1}[{0}];", currentlayname, fromfilter);
                            }
                            tempV += string.Format("[0L][{0}]overlay={1}:{2}[0L];", currentlayname, x, y);

                        }
                        else
                        {
                            // Static layers are overlaid at the canvas offset or at 0:0, not at
                            // the frame's own X and Y.
                            if (p.MinPositionforMp4.X < 0 || p.MinPositionforMp4.Y < 0)
                            {
                                tempV += string.Format(" [0L][{0}]overlay={1}:{2}[0L];", currentlayname, (int)-p.MinPositionforMp4.X, (int)-p.MinPositionforMp4.Y);
                            }
                            else
                            {
                                tempV += string.Format(" [0L][{0}]overlay=0:0[0L];", currentlayname);
                            }

                        }
                    }

                    // idex and H_A_count stay 0 in this method, so this is "P0F" followed by the
                    // frame's position in Frames.
                    p.LastIndexName = "P" + idex + "F" + (p.Frames.IndexOf(_f) - H_A_count);

                    paras += tempO;
                }
                // The enlarged canvas is cropped back to the page size at the same offset it was
                // widened by.
                if (p.MinPositionforMp4.X < 0 || p.MinPositionforMp4.Y < 0)
                {
                    tempV += string.Format("[0L]crop={1}:{2}:{3}:{4}[0L];", p.LastIndexName, p.Width, p.Height, (int)-p.MinPositionforMp4.X, (int)-p.MinPositionforMp4.Y);
                }
                totalDuration += Math.Max(p.Duration, p.CalCuteDuration);
                string mapParas = "";
                // A single-segment concat closes the graph on [0L], giving the unlabelled output
                // stream.
                tempV += string.Format("[0L]concat=1:v=1:a=0", CurrentI + 1);


                paras += string.Format(" -filter_complex \"{0}\"", tempV);

                // MP4 uses H.264 with yuv420p. MOV, and GIF written as MOV, use qtrle, which keeps
                // transparency. Other formats get no codec options.
                if (format == ".mp4")
                {
                    mapParas = " -c:v libx264  " + " -pix_fmt yuv420p  ";
                }
                else if (format == ".mov" || format == ".gif")
                {
                    mapParas = " -vcodec qtrle  ";
                }

                stringlist.Add(paras + mapParas + "\"" + _paras + "\"");
            }
            return stringlist;
        }



        /// <summary>
        /// Always returns false.
        /// </summary>
        private bool checkLongTimeMake(MediaFrame f, MediaPaper p)
        {
            return false;
        }
    }
}
