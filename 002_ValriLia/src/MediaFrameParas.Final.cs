/*
 * Builds ffmpeg command-line argument strings for exporting a composed video, and turns a move
 * animation into position expressions in a time variable t. MakeAfterStartMove resolves an end
 * position from placeholders and derives distance and direction. It then writes clamped x and y
 * expressions whose shape depends on the speed style, and moves the caller's start point to the
 * end point so the next call starts there. GetFinalPara wraps GetFinalmedia, which concatenates
 * each paper's rendered clip, optionally after a 0.1 second intro image, and maps a separate audio
 * file. For GIF output, GetFinalPara appends chained commands that convert the intermediate .mov.
 * GetFinalmedia and GetFinalChildPara reset the shared CurrentI input counter before numbering
 * inputs.
 */
using System;
using System.Collections.Generic;
using ValriLia.Model.Animation;
using System.Windows;

namespace ValriLia
{
    public partial class MediaFrameParas
    {
        public bool HasA { set; get; }
        public bool HasV { set; get; }
        /// <summary>
        /// Output frame size; GetFinalmedia passes MediaWidth and MediaHeight as the -s WxH value.
        /// </summary>
        public int MediaWidth { set; get; }
        public int MediaHeight { set; get; }
        /// <summary>
        /// Papers are concatenated in list order, one input each; the many-colour GIF path scales
        /// to the width of entry 0, so it needs at least one paper.
        /// </summary>
        public List<MediaPaper> MediaPapers { set; get; }

        /// <summary>
        /// Returns x and y expressions of t that move from startpoint toward the animation's end
        /// point, each clamped at the end coordinate. Through its ref parameters it reports which
        /// axes change, fills the out-position strings when leaving starts after the move, and
        /// advances startpoint.
        /// </summary>
        private static StringPoint MakeAfterStartMove(AnimationBase ab, MediaFrame f, MediaPaper parentpaper, double starttime, double leavestarttime, ref Point startpoint, ref string xoutposition, ref string youtposition, ref bool isxpositionchaned, ref bool isypositionchaned)
        {
            MoveAnimation ma = (ab as MoveAnimation);
            string str = ma.EndPosition;
            string replacestr;
            // Lowercase and uppercase x/y become the start coordinates, uppercase W/H the parent
            // paper size and lowercase w/h the frame size; "W-w,y" with parent width 800, frame
            // width 200 and start y 50 becomes "800-200,50".
            replacestr = str.Replace("x", (startpoint.X).ToString()).Replace("X", (startpoint.X).ToString()).Replace("Y", (startpoint.Y).ToString()).Replace("y", (startpoint.Y).ToString()).Replace("W", (parentpaper.Width).ToString()).Replace("w", (f.Width).ToString()).Replace("H", (parentpaper.Height).ToString()).Replace("h", (f.Height).ToString());
            // Only the first two comma-separated parts are used, as x and y, so EndPosition needs
            // at least two parts.
            string[] poss = replacestr.Split(',');
            double posx = 0, posy = 0;
            Point endpoint;
            // Plain numbers are taken directly; if either part is not a number, both parts are
            // evaluated as formulas such as "800-200".
            if (double.TryParse(poss[0], out posx) && double.TryParse(poss[1], out posy))
            {
                endpoint = new Point(posx, posy);
            }
            else
            {
                mymathhelper.FormulaDeal fd = new mymathhelper.FormulaDeal();
                endpoint = new Point(fd.ExpressionToDouble(poss[0]), fd.ExpressionToDouble(poss[1]));
            }
            if (endpoint.X != startpoint.X)
            {
                isxpositionchaned = true;
            }
            if (endpoint.Y != startpoint.Y)
            {
                isypositionchaned = true;
            }
            //计算距离
            double length = Math.Sqrt(Math.Pow(endpoint.X - startpoint.X, 2) + Math.Pow(endpoint.Y - startpoint.Y, 2));
            //角度
            double Tana = Math.Atan2(endpoint.Y - startpoint.Y, endpoint.X - startpoint.X);
            // Atan2 returns -π..π; adding 2π to negatives gives 0..2π without changing the cosine
            // and sine taken below.
            if (Tana < 0)
            {
                Tana += 2 * Math.PI;
            }
            // Rounded unit direction components; their signs later choose max or min clamping for
            // each axis.
            double directionx = Math.Round(Math.Cos(Tana), 3);
            double directiony = Math.Round(Math.Sin(Tana), 3);

            //动画开始时间t
            double t = ma.SkipTime + starttime;
            //减去开始时间是为了从零开始算
            string k = string.Format("(t-{0})", t, ma.PlayTime);

            //未考虑速度类型的初速度
            double startspeed = Math.Round(length / ma.PlayTime, 1);

            //计算出来的移动速度表达式
            string speedexpression = string.Format("{0}*{1}", k, Math.Round(length / ma.PlayTime, 4));
            //根据不同的速度类型按照加速度公式：s=ut+0.5*a*t^2计算出来不同的速度公式计算距离
            if (ma.SpeedStyle == SpeedStyleEnum.SlowToFast)
            {
                //初速度
                double u = 0.5 * startspeed;
                //求加速度，用的最基本的运动学公式
                double a = Math.Round((length - u * ma.PlayTime) * 2 / (ma.PlayTime * ma.PlayTime), 4);
                //最终计算出来的移动速度表达式
                speedexpression = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", u, a, k);
            }
            else if (ma.SpeedStyle == SpeedStyleEnum.FastToSlow)
            {
                //计算出来的移动速度表达式
                k = string.Format("min(t-{0},{1})", t, ma.PlayTime);
                //初速度
                double u = 2 * startspeed;
                //求加速度，用的最基本的运动学公式
                double a = Math.Round((length - u * ma.PlayTime) * 2 / (ma.PlayTime * ma.PlayTime), 4);
                //最终计算出来的移动速度表达式
                speedexpression = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", u, a, k);
            }
            else if (ma.SpeedStyle == SpeedStyleEnum.SlowToFastToSlow)
            {
                //计算出来的移动速度表达式
                k = string.Format("min(t-{0},{1})", t, ma.PlayTime);
                //第一个阶段初速度
                double u = 0.5 * startspeed;
                //第一个阶段长度
                double l1 = length * 0.5;
                //第一个阶段长度时间
                double t1 = ma.PlayTime * 0.5;
                //求加速度，用的最基本的运动学公式
                double a = Math.Round((l1 - u * t1) * 2 / (t1 * t1), 4);

                //第二阶段长度
                double l2 = length * 0.5;
                //第二个阶段长度时间
                double t2 = ma.PlayTime * 0.5;
                //第二个阶段初速度
                double u2 = (u + a * t1);
                //求加速度，用的最基本的运动学公式
                double a2 = Math.Round((l2 - u2 * t2) * 2 / (t2 * t2), 4);
                //最终计算出来的移动速度表达式
                string speedexpression1 = string.Format("min({0:F4},{1})", t1, k);
                // The first half uses elapsed time capped at t1 and the second half uses time past
                // t1 floored at 0, so their sum is the phase-one distance until halfway, then full
                // phase one plus phase two. With length 100 and PlayTime 2: u=25, a=50, u2=75,
                // a2=-50, and each half covers 50.
                string speedexpression2 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", u, a, speedexpression1);

                string speedexpression3 = string.Format("max(0,{0}-{1:F4})", k, t1);
                string speedexpression4 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", u2, a2, speedexpression3);

                speedexpression = "(" + speedexpression2 + "+" + speedexpression4 + ")";

            }
            else if (ma.SpeedStyle == SpeedStyleEnum.FastToSlowToFast)
            {
                //计算出来的移动速度表达式
                k = string.Format("min(t-{0},{1})", t, ma.PlayTime);
                //第一个阶段初速度
                double u = 2 * startspeed;
                //第一个阶段长度
                double l1 = length * 0.5;
                //第一个阶段长度时间
                double t1 = ma.PlayTime * 0.5;
                //求加速度，用的最基本的运动学公式
                double a = Math.Round((l1 - u * t1) * 2 / (t1 * t1), 4);

                //第二阶段长度
                double l2 = length * 0.5;
                //第二个阶段长度时间
                double t2 = ma.PlayTime * 0.5;
                //第二个阶段初速度
                double u2 = (u + a * t1);
                //求加速度，用的最基本的运动学公式
                double a2 = Math.Round((l2 - u2 * t2) * 2 / (t2 * t2), 4);

                //最终计算出来的移动速度表达式
                string speedexpression1 = string.Format("min({0:F4},{1})", t1, k);
                // Same two-phase sum, mirrored: with length 100 and PlayTime 2, u=100 and a=-100
                // bring the speed to u2=0 at halfway, then a2=100 speeds it back up; each half
                // covers 50.
                string speedexpression2 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", u, a, speedexpression1);

                string speedexpression3 = string.Format("max(0,{0}-{1:F4})", k, t1);
                string speedexpression4 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", u2, a2, speedexpression3);

                speedexpression = "(" + speedexpression2 + "+" + speedexpression4 + ")";
            }

            //计算移动过程中的结束位置
            string moveout = "";
            // The speed expression is the distance travelled since the move began, from
            // s=ut+0.5at² with a chosen so s equals length at PlayTime. With length 100 and
            // PlayTime 2: SlowToFast gives u=25, a=25; FastToSlow gives u=100, a=-50. FastToSlow
            // caps time with min because past PlayTime its negative acceleration would shrink the
            // distance again.
            string rempara3 = "";

            #region 计算x
            mymathhelper.FormulaDeal fd2 = new mymathhelper.FormulaDeal();
            // Toward smaller x, max stops the coordinate at the end x; otherwise min does, so the
            // uncapped time of the constant and SlowToFast cases cannot carry it past the end
            // point.
            if (directionx < 0)
            {
                moveout = string.Format("max({2},{0}+{3}*({1}))",
                   startpoint.X, directionx, endpoint.X, speedexpression);
                // Only when leaving starts after this move starts is the expression evaluated with
                // t set to leavestarttime; otherwise xoutposition keeps its incoming value.
                if (leavestarttime > t)
                {
                    xoutposition = fd2.SpiltExpression(moveout.Replace("t", (leavestarttime).ToString()));
                }
            }
            else
            {
                moveout = string.Format("min({2},{0}+{3}*({1}))", startpoint.X, directionx, endpoint.X, speedexpression);
                if (leavestarttime > t)
                {
                    xoutposition = fd2.SpiltExpression(moveout.Replace("t", (leavestarttime).ToString()));
                }
            }
            #endregion
            #region 计算y
            if (directiony < 0)
            {
                // The arguments are ordered differently from the x case but still form start +
                // speed*(direction), clamped at the end y.
                rempara3 = string.Format("max({3},{0}+{1}*({2}))",
                  startpoint.Y, speedexpression, directiony, endpoint.Y);
                if (leavestarttime > t)
                {
                    youtposition = fd2.SpiltExpression(rempara3.Replace("t", (leavestarttime).ToString()));
                }
            }
            else
            {
                rempara3 = string.Format("min({3},{0}+{1}*({2}))", startpoint.Y, speedexpression, directiony, endpoint.Y);
                if (leavestarttime > t)
                {
                    youtposition = fd2.SpiltExpression(rempara3.Replace("t", (leavestarttime).ToString()));
                }
            }
            #endregion

            //转为已经处理过的了
            startpoint.X = endpoint.X;
            // With the start point moved to the end point, the same variable can be passed
            // straight to the next move.
            startpoint.Y = endpoint.Y;
            // The unevaluated x and y expressions are returned as a pair.
            return new StringPoint(moveout, rempara3);
        }

        /// <summary>
        /// Wraps a path in double quotes for the command line and rejects any path already
        /// containing a quote, since it could not be wrapped this way.
        /// </summary>
        private static string QuoteArg(string path)
        {
            if (path.IndexOf('"') >= 0)
            {
                throw new ArgumentException("Path contains a quote character.", "path");
            }
            return "\"" + path + "\"";
        }

        /// <summary>
        /// Builds arguments that mux the source .mov video with its matching .aac audio into the
        /// target .mov without re-encoding; -map 0:0 and 1:0 take the first stream of each input.
        /// </summary>
        public string GetFinalChildPara(string sourcefilename, string targetfilename)
        {



            CurrentI = 0;
            string filterdesc = " ";
            string inputpara = @MainPage.mettshort + sourcefilename + ".mov";
            filterdesc += string.Format(" -i {0}", QuoteArg(inputpara));

            inputpara = @MainPage.mettshort + sourcefilename + ".aac";

            filterdesc += string.Format(" -i {0}", QuoteArg(inputpara));

            string resultpara = " -map 0:0 -map 1:0  -c:v copy -c:a copy  ";
            //输出
            string outputpara = @MainPage.mettshort + targetfilename + ".mov";

            return filterdesc + resultpara + QuoteArg(outputpara);
        }

        /// <summary>
        /// Builds arguments that concatenate the paper clips into filename, with video from the
        /// concat filter and audio from the .aac named after filename.
        /// </summary>
        private string GetFinalmedia(string filename, string format, string firstpapericopath)
        {
            CurrentI = 0;
            string filterdesc = " ";

            string inputpara = "";
            string concatinputpara = " ";
            int papercount = MediaPapers.Count;

            //如果要加上倒过来播放的部分
            if (firstpapericopath != "")
            {
                //得到倒过来播放原来文件的地址
                string invertpath = LoadUtils.MakeFilePath("mett", System.Guid.NewGuid() + (format == ".gif" ? ".mov" : ".mp4"));
                //添加图片
                concatinputpara += string.Format(" -t 0.1 -i {0}", QuoteArg(firstpapericopath));
                //图片没有声音，将直接添加一段静音
                concatinputpara += string.Format(" -f lavfi  -t {0} -i anullsrc=channel_layout=stereo:sample_rate=44100 ", 0.1);
                // The intro image becomes a 0.1 second clip with silent stereo audio, written to a
                // temporary file. The && ends that command and starts another ffmpeg.exe whose
                // first input is that file.
                if (format == ".mp4")
                {
                    concatinputpara += string.Format(" -c:v libx264  -pix_fmt yuv420p {0}&&ffmpeg.exe -i {0} ", QuoteArg(invertpath));
                }
                else
                {
                    concatinputpara += string.Format(" -vcodec qtrle {0}&&ffmpeg.exe -i {0} ", QuoteArg(invertpath));
                }

                // The intro is input 0, so every paper index shifts by one and the concat gets one
                // more segment.
                inputpara += string.Format("[{0}]", 0);
                CurrentI += 1;
                papercount += 1;
            }

            //设置舞台视频
            foreach (MediaPaper mp in MediaPapers)
            {
                // GIF exports read each paper's .mov rendering, because the GIF is made later from
                // the concatenated .mov.
                string mediapath = MainPage.mettshort + mp.GuidName + (format == ".gif" ? ".mov" : format);
                concatinputpara += string.Format(" -i {0}", QuoteArg(mediapath));
                //记录输入
                inputpara += string.Format("[{0}]", CurrentI);
                // After the loop, CurrentI equals the number of video inputs, which is the index
                // of the audio input added next. With an intro and two papers, inputs 0 to 2 are
                // video and 3 is audio, giving [0][1][2]concat=3:v=1:a=0[vout] and -map 3.
                CurrentI++;
            }
            //设置音频
            concatinputpara += string.Format(" -i {0}", QuoteArg(filename.Replace(".mp4", ".aac").Replace(".mov", ".aac")));
            //设置拼接部分
            inputpara += string.Format("concat={0}:v=1:a=0[vout]", papercount);
            //连接
            filterdesc += string.Format("{0} -filter_complex \"{1}\"", concatinputpara, inputpara);
            //输出

            string resultpara = "";
            // MP4 and unrecognised formats encode H.264 in yuv420p; GIF shares the MOV settings
            // because its intermediate file is a .mov.
            if (format == ".mp4")
            {
                resultpara = string.Format(" -map \"[vout]\"  -map {0} -c:v libx264  -pix_fmt yuv420p ", CurrentI);
            }
            else if (format == ".mov")
            {
                // The MOV branch maps [vout] and the audio input and encodes the video with qtrle.
                resultpara = string.Format(" -map \"[vout]\"  -map {0} -vcodec qtrle ", CurrentI);
            }
            else if (format == ".gif")
            {
                resultpara = string.Format(" -map \"[vout]\"  -map {0} -vcodec qtrle ", CurrentI);
            }
            else
            {
                resultpara = string.Format(" -map \"[vout]\"  -map {0} -c:v libx264  -pix_fmt yuv420p ", CurrentI);
            }

            // -s scales the output to MediaWidth x MediaHeight before the quoted output path.
            return filterdesc + resultpara + string.Format(" -s {0}x{1} ", MediaWidth, MediaHeight) + QuoteArg(filename);
        }

        /// <summary>
        /// For GIF, the concatenated video is first written as a .mov of the same name, with no
        /// intro image, and &amp;&amp; appends its conversion to .gif at the given fps.
        /// </summary>
        public string GetFinalPara(string filename, string format, string firstpapericopath, int fps = 24, bool ismorecolor = false)
        {
            string basemett = GetFinalmedia(filename.Replace(".gif", ".mov"), format, format == ".gif" ? "" : firstpapericopath);
            if (format == ".gif")
            {
                // The many-colour path runs palettegen into a .png of the same name at 320 pixels
                // wide, then paletteuse maps the .mov onto that palette, scaled to the first
                // paper's width.
                if (ismorecolor)
                {
                    string para1 = string.Format("&&ffmpeg -i {0}  -b 568k -r {2} -vf fps={2},scale=320:-1:flags=lanczos,palettegen -y {1}", QuoteArg(filename.Replace(".gif", ".mov")), QuoteArg(filename.Replace(".gif", ".png")), fps);
                    string para2 = string.Format("&&ffmpeg -i {0} -i {1} -r {4} -lavfi fps={4},scale={3}:-1:flags=lanczos[x];[x][1:v]paletteuse -f gif  {2}", QuoteArg(filename.Replace(".gif", ".mov")), QuoteArg(filename.Replace(".gif", ".png")), QuoteArg(filename), (int)MediaPapers[0].Width, fps);

                    basemett =basemett+  para1 + para2;
                }
                else
                {
                    // A single conversion without a generated palette, at the given frame rate.
                    string para2 = string.Format("&&ffmpeg -i {0}  -r {1}  -f gif  {2}", QuoteArg(filename.Replace(".gif", ".mov")), fps, QuoteArg(filename));
                    basemett+=para2;
                }
            }
            return basemett;



        }

    }
}
