/*
 * Builds FFmpeg filter-graph text for one layer and returns it through out strings: the overlay x
 * and y expressions, a filter chain of fades, zoompan and geq steps, and an optional separate mask
 * graph. makeoverlayxy runs four stages that share local strings. The first covers the start
 * animation (fade or edge mask, movement, zoom). Later move animations are then chained through
 * MakeAfterStartMove, followed by the end animation (fade-out mask, exit movement, zoom) and a
 * final assembly. Several strings keep a literal "{0}" that a later string.Format fills, so the
 * order of these steps matters. The end stage starts from xpos/ypos, the resting position the
 * earlier stages computed at time d.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeneralInterFace;
using System.Windows;
using ValriLia.Model;
using ValriLia.Model.Animation;
namespace ValriLia
{
    public partial class MediaFrameParas
    {
        /// <summary>
        /// 处理PrimaryBackGround部分图层动画部分滤镜
        /// </summary>
        static void makeoverlayxy(MediaFrame f, MediaPaper parentpaper, bool isfolder, bool hasalpha, string layername, out string premaskname, out string xstring, out string ystring, out string fadeinandout)
        {
            // MediaDuration, d, ee and c choose between two timelines. With an end animation that
            // starts at ParentEnd, the layer runs for the parent paper's length and the end stage
            // begins right at that end, so nothing is subtracted. Otherwise all four come from the
            // frame's own CalCuteDuration minus the end animation's play time. Example:
            // CalCuteDuration 10 and an end play time of 2 give MediaDuration 10, d 8, ee 10, c 8.
            double MediaDuration = f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? parentpaper.CalCuteDurationPlus : f.CalCuteDuration;
            double d = MediaDuration - (f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? 0 : f.EndAnimation.GetPlayTimeLong());
            // ee is the last moment the layer is shown in the simple position cases near the end.
            // c is the time from which the overlay expressions switch to the end-stage values. d
            // is the time from which fade-out, end masks, exit movement and end zoom are measured.
            double ee = f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? parentpaper.CalCuteDuration : (f.CalCuteDuration);
            double c = ee - (f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? 0 : f.EndAnimation.GetPlayTimeLong());
            if (isfolder)
            {
                double folderDuration = parentpaper.CalCuteDurationPlus;
            }
            // Both position templates start hidden. Up to the start animation's SkipTime the
            // coordinate is NAN; after that the "{0}" placeholder receives the computed expression
            // at the end of the method. The single quotes keep the whole expression as one filter
            // option. Example: SkipTime 1.5 gives 'if(lte(t,1.5),NAN,{0})'.
            xstring = string.Format("'if(lte(t,{0}),NAN,", f.StartAnimation.SkipTime);
            ystring = string.Format("'if(lte(t,{0}),NAN,", f.StartAnimation.SkipTime);
            xstring += "{0})'";
            ystring += "{0})'";
            string xcalstring = "";
            string ycalstring = "";
            // xend/yend hold the end-stage expressions and default to the layer's X and Y.
            // xpos/ypos also start at X and Y, and each stage that moves the layer overwrites
            // them, so they hold the latest resting position when the end stage begins.
            string xend = f.X.ToString();
            string yend = f.Y.ToString();
            string xpos = f.X.ToString();
            string ypos = f.Y.ToString();
            fadeinandout = "";
            // xl collects the fade-out filter, m the zoom filters, n one end-zoom piece, mask the
            // start edge mask and yl the end edge mask. Each stays empty when unused, and the
            // assembly stage decides what to join by testing for "".
            string xl = "";
            string m = "";
            string n = "";
            string mask = "";
            string yl = "";
            // ischandex/ischandey turn true when some move changes that axis. Only then does the
            // final xstring/ystring carry a time expression; otherwise the axis collapses to the
            // fixed X or Y.
            bool ischandex = false;
            bool ischandey = false;
            // alpha is the full-opacity value that every geq mask scales and clips to. When the
            // input already has an alpha channel, it becomes the geq term alpha(X,Y), so the mask
            // multiplies each pixel's own alpha instead of forcing 255.
            string alpha = "255";
            if (hasalpha)
            {
                alpha = "alpha(X,Y)";
            }
            // Start stage: fade or mask first, then movement, then zoom, all driven by the
            // StartAnimation settings.
            if (f.StartAnimation.HasAnimation())
            {
                LayerStartAndEndAnimation s = f.StartAnimation;
                // Normal uses the fade filter on the alpha plane. Every other kind builds a geq
                // alpha expression in mask. In it a front sweeps over the layer at b pixels per
                // second starting at SkipTime. Pixels within a (FadeDeap percent of the relevant
                // size) behind the front ramp from full alpha down to 0.
                if (s.Fade != FadeEnum.None)
                {
                    if (s.Fade == FadeEnum.Normal)
                    {
                        // Example: SkipTime 1 and PlayTime 2 give fade=t=in:st=1:d=2:alpha=1,
                        // which fades only the alpha in over seconds 1 to 3.
                        fadeinandout = "fade=t=in:st={0}:d={1}:alpha=1";
                        fadeinandout = string.Format(fadeinandout, s.SkipTime, s.PlayTime);
                    }
                    else if (s.Fade == FadeEnum.Left)
                    {
                        // Example: Width 200, FadeDeap 50, PlayTime 2, SkipTime 1 give a = 100 and
                        // b = 100. At T = 2 the front is at X = 100. X = 50 gives 1.5, clipped to
                        // full alpha; X = 150 gives half alpha; X = 250 gives a negative value,
                        // clipped to 0. At T = 3 the front reaches the right edge.
                        double a = Math.Round(f.Width * s.FadeDeap / 100, 4);
                        double b = Math.Round(f.Width / s.PlayTime, 4);
                        mask = "clip({3}*(1-(X-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.Right)
                    {
                        // Right mirrors Left by measuring W-X, so the reveal starts at the right
                        // edge and travels left at the same speed.
                        double a = Math.Round(f.Width * s.FadeDeap / 100, 4);
                        double b = Math.Round(f.Width / s.PlayTime, 4);
                        mask = "clip({3}*(1-(W-X-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.Top)
                    {
                        // Top and Bottom repeat the Left/Right formulas on Y with the layer's
                        // Height as travel length and ramp base.
                        double a = Math.Round(f.Height * s.FadeDeap / 100, 4);
                        double b = Math.Round(f.Height / s.PlayTime, 4);
                        mask = "clip({3}*(1-(Y-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.Bottom)
                    {
                        double a = Math.Round(f.Height * s.FadeDeap / 100, 4);
                        double b = Math.Round(f.Height / s.PlayTime, 4);
                        mask = "clip({3}*(1-(H-Y-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.LeftTop)
                    {
                        // The diagonal kinds measure the mean of two edge distances, so the front
                        // moves along a 45-degree line. Both the ramp width and the speed are
                        // based on the larger of width and height.
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 4);
                        double b = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 4);
                        mask = "clip({3}*(1-((X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.RightTop)
                    {
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 4);
                        double b = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 4);
                        mask = "clip({3}*(1-((W-X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.RightBottom)
                    {
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 4);
                        double b = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 4);
                        mask = "clip({3}*(1-((H+W-X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.LeftBottom)
                    {
                        // LeftBottom uses the same diagonal formula as the other corners, measured
                        // from the bottom-left via (H+X-Y)/2; its two values are rounded to 2
                        // places.
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 2);
                        double b = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 2);
                        mask = "clip({3}*(1-((H+X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.CircleLeftTop)
                    {
                        // CircleLeftTop measures the straight-line distance of each pixel from the
                        // top-left corner. The ramp width and the speed use the layer's diagonal,
                        // so the circular front reaches the far corner after PlayTime.
                        double a = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) * s.FadeDeap / 100, 4);
                        double b = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) / s.PlayTime, 4);
                        mask = "clip({3}*(1-((X^2+Y^2)^0.5-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.CircleCenter)
                    {
                        // CircleCenter grows a circle from the middle. Its speed uses half the
                        // diagonal, because the front only has to travel from the centre to the
                        // corners. Math.Max(a, 1) below keeps the ramp divisor at least 1 even
                        // when FadeDeap is 0.
                        double a = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) * s.FadeDeap / 100, 4);
                        double b = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) / s.PlayTime / 2, 4);
                        if (f.Width > f.Height)
                        {
                            // When the layer is wider than tall, k = W/H and the horizontal offset
                            // is divided by k. Example 400x200: k = 2, and W/{2} - X/{3} becomes
                            // W/4 - X/2, which is (W/2 - X)/2. Horizontal distances count half, so
                            // the front widens with the layer's shape.
                            double k = Math.Round((double)f.Width / (double)f.Height, 4);
                            mask = "clip({5}*(1-(((W/{2}-X/{3})^2+(H/2-Y)^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            mask = string.Format(mask, b, Math.Max(a, 1), k * 2, k, s.SkipTime, alpha);
                        }
                        else
                        {
                            // Otherwise k = 2H/W and the vertical terms are divided instead.
                            // Example 200x400: k = 4, so the vertical term becomes H/8 - Y/4 while
                            // the horizontal term stays W/2 - X.
                            double k = Math.Round((double)2 * f.Height / (double)f.Width, 4);
                            mask = "clip({5}*(1-(((W/2-X)^2+(H/{2}-Y/{3})^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            mask = string.Format(mask, b, Math.Max(a, 1), k * 2, k, s.SkipTime, alpha);
                        }
                    }
                    else if (s.Fade == FadeEnum.RectangleCenterH)
                    {
                        // RectangleCenterH opens a vertical band from the centre line. Pixels
                        // within b*(T-SkipTime) of W/2 get full alpha, and pixels outside the band
                        // ramp down over a on each side. Example: Width 200, PlayTime 2 gives b =
                        // 50, so one second in, the band spans X 50 to 150.
                        double a = Math.Round(f.Width * s.FadeDeap / 100, 4);
                        double b = Math.Round(f.Width / s.PlayTime / 2, 4);
                        mask = "if(lte(X,W/2-{0}*(T-{2})),clip({3}*(1-(W/2-{0}*(T-{2})-X)/{1}),0,{3}),if(gte(X,W/2+{0}*(T-{2})),clip({3}*(1-(-W/2-{0}*(T-{2})+X)/{1}),0,{3}),{3}))";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.RectangleCenterV)
                    {
                        // RectangleCenterV is the same band turned sideways: it opens from H/2
                        // along Y at Height/PlayTime/2 pixels per second.
                        double a = Math.Round(f.Height * s.FadeDeap / 100, 4);
                        double b = Math.Round(f.Height / s.PlayTime / 2, 4);
                        mask = "if(lte(Y,H/2-{0}*(T-{2})),clip({3}*(1-(H/2-{0}*(T-{2})-Y)/{1}),0,{3}),if(gte(Y,H/2+{0}*(T-{2})),clip({3}*(1-(-H/2-{0}*(T-{2})+Y)/{1}),0,{3}),{3}))";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.WindowH)
                    {
                        // WindowH runs the Left sweep inside each 20-pixel column through
                        // mod(X,20), so all stripes reveal at the same time. The stripe width 20
                        // is the travel length, giving a speed of 20/PlayTime.
                        double a = Math.Round(20 * s.FadeDeap / 100, 4);
                        double b = Math.Round(20 / s.PlayTime, 4);
                        mask = "clip({3}*(1-(mod(X,20)-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                    else if (s.Fade == FadeEnum.WindowV)
                    {
                        // WindowV runs the same striped sweep in 20-pixel rows via mod(Y,20).
                        double a = Math.Round(20 * s.FadeDeap / 100, 4);
                        double b = Math.Round(20 / s.PlayTime, 4);
                        mask = "clip({3}*(1-(mod(Y,20)-(T-{2})*{0})/{1}),0,{3})";
                        mask = string.Format(mask, b, a, s.SkipTime, alpha);
                    }
                }
                // lab keeps only entries whose runtime type is exactly MoveAnimation (derived
                // types are left out), in list order. These moves are chained after the start
                // animation, and a non-empty lab turns off repeat and go-and-back below.
                List<AnimationBase> lab = f.AfterStartAnimations.Where(p => p.GetType() == typeof(MoveAnimation)).ToList();
                // Start movement: StartPosition and EndPosition are resolved to points, SpeedStyle
                // picks a distance-over-time formula chabu, and chabu is projected on each axis
                // with the direction's cosine and sine.
                if (s.Direction != DirectionEnum.None)
                {
                    // Position strings use single-letter tokens. x/X and y/Y become the layer's X
                    // and Y, upper-case W/H the parent paper size, and lower-case w/h the layer
                    // size. Example: "W-w,y" on a 1920-wide paper with a 200-wide layer at Y 50
                    // becomes "1920-200,50". Each string is split on commas and needs at least two
                    // parts.
                    string np = s.StartPosition.Replace("x", f.X.ToString()).Replace("X", f.X.ToString()).Replace("Y", f.Y.ToString()).Replace("y", f.Y.ToString()).Replace("W", parentpaper.Width.ToString()).Replace("w", f.Width.ToString()).Replace("H", parentpaper.Height.ToString()).Replace("h", f.Height.ToString());
                    string[] npds = np.Split(',');
                    double np1 = 0;
                    double np2 = 0;
                    Point point1 = new Point();
                    string np3 = s.EndPosition.Replace("x", f.X.ToString()).Replace("X", f.X.ToString()).Replace("Y", f.Y.ToString()).Replace("y", f.Y.ToString()).Replace("W", parentpaper.Width.ToString()).Replace("w", f.Width.ToString()).Replace("H", parentpaper.Height.ToString()).Replace("h", f.Height.ToString());
                    string[] npds3 = np3.Split(',');
                    double np3x = 0;
                    double np3y = 0;
                    Point point3 = new Point();
                    // When all four parts parse as plain numbers they are used directly. If any
                    // one fails, all four are evaluated with FormulaDeal.ExpressionToDouble, so
                    // "1920-200" becomes 1720.
                    if (double.TryParse(npds[0], out np1) && double.TryParse(npds[1], out np2) && double.TryParse(npds3[0], out np3x) && double.TryParse(npds3[1], out np3y))
                    {
                        point1 = new Point(np1, np2);
                        point3 = new Point(np3x, np3y);
                    }
                    else
                    {
                        mymathhelper.FormulaDeal formula = new mymathhelper.FormulaDeal();
                        point1 = new Point(formula.ExpressionToDouble(npds[0]), formula.ExpressionToDouble(npds[1]));
                        point3 = new Point(formula.ExpressionToDouble(npds3[0]), formula.ExpressionToDouble(npds3[1]));
                    }
                    // A changed coordinate on either axis marks that axis as animated; equal
                    // coordinates leave the flag as it was.
                    if (point3.X != point1.X)
                    {
                        ischandex = true;
                    }
                    if (point3.Y != point1.Y)
                    {
                        ischandey = true;
                    }
                    // The direction angle is normalized into [0, 2π). addspeed and addspeed2 are
                    // its cosine and sine rounded to 4 places, the share of each unit of travel
                    // that falls on x and y. Example: from (0,0) to (30,40) the distance is 50,
                    // cosine 0.6 and sine 0.8.
                    double point10point3distance = Math.Sqrt(Math.Pow(point3.X - point1.X, 2) + Math.Pow(point3.Y - point1.Y, 2));
                    double angle = Math.Atan2(point3.Y - point1.Y, point3.X - point1.X);
                    if (angle < 0)
                    {
                        angle += Math.PI * 2;
                    }
                    double addspeed = Math.Round(Math.Cos(angle), 4);
                    double addspeed2 = Math.Round(Math.Sin(angle), 4);
                    // shiji is the elapsed-time term put into every distance formula. By default
                    // it is t minus the start SkipTime and has no upper bound.
                    string shiji = string.Format("(t-{0})", s.SkipTime, s.PlayTime);
                    double reduce = d - s.SkipTime;
                    //匀速移动情况下的单位移动路程
                    double jiansu = Math.Round(point10point3distance / s.PlayTime, 4);
                    string chabuback = "";
                    // RepeartMove restarts shiji every PlayTime. GoAndBack uses a period of
                    // 2*PlayTime (out and back) and, being tested second, wins when both are set.
                    // Neither applies when later move animations exist.
                    if (s.RepeartMove && Helps.Count(lab) == 0)
                    {
                        shiji = string.Format("mod((t-{0}),{1})", s.SkipTime, s.PlayTime);
                    }
                    if (s.GoAndBack && Helps.Count(lab) == 0)
                    {
                        shiji = string.Format("mod((t-{0}),2*{1})", s.SkipTime, s.PlayTime);
                    }
                    // chabu is the distance covered so far, as an expression of shiji. The default
                    // is linear. Example: distance 100, PlayTime 2, SkipTime 1 give "(t-1)*50".
                    string chabu = string.Format("{0}*{1}", shiji, Math.Round(point10point3distance / s.PlayTime, 4));
                    if (s.SpeedStyle == SpeedStyleEnum.Normal)
                    {
                        // For go-and-back, chabuback applies the same law to shiji minus PlayTime,
                        // the time elapsed inside the return leg.
                        if (s.GoAndBack)
                        {
                            chabuback = string.Format("{0}*{1}", "(" + shiji + "-" + s.PlayTime + ")", Math.Round(point10point3distance / s.PlayTime, 4));
                        }
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.SlowToFast)
                    {
                        //慢-快
                        double v1 = 0.5 * jiansu;
                        // SlowToFast starts at half the mean speed and accelerates evenly, so the
                        // distance after PlayTime equals the full distance. Example: distance 100
                        // over 2 s gives v1 25 and a1 25; 25*2 + 25*4/2 = 100.
                        double a1 = Math.Round((point10point3distance - v1 * s.PlayTime) * 2 / (s.PlayTime * s.PlayTime), 4);
                        chabu = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v1, a1, shiji);
                        if (s.GoAndBack && Helps.Count(lab) == 0)
                        {
                            chabuback = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v1, a1, "(" + shiji + "-" + s.PlayTime + ")");
                        }
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.FastToSlow)
                    {
                        //快-慢
                        if (!s.RepeartMove && !s.GoAndBack)
                        {
                            // Without repetition shiji is capped at PlayTime. The decelerating
                            // curve would otherwise pass its stop point and run backward.
                            shiji = string.Format("min(t-{0},{1})", s.SkipTime, s.PlayTime);
                        }
                        // FastToSlow starts at twice the mean speed with a negative acceleration.
                        // Example: distance 100 over 2 s gives v1 100 and a1 -50; 100*2 - 50*4/2 =
                        // 100, and the speed reaches 0 exactly at PlayTime.
                        double v1 = 2 * jiansu;
                        double a1 = Math.Round((point10point3distance - v1 * s.PlayTime) * 2 / (s.PlayTime * s.PlayTime), 4);
                        chabu = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v1, a1, shiji);
                        if (s.GoAndBack && Helps.Count(lab) == 0)
                        {
                            chabuback = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v1, a1, "(" + shiji + "-" + s.PlayTime + ")");
                        }
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.SlowToFastToSlow)
                    {
                        // The two-phase styles also cap shiji at PlayTime when neither repetition
                        // mode is on.
                        if (!s.RepeartMove && !s.GoAndBack)
                        {
                            shiji = string.Format("min(t-{0},{1})", s.SkipTime, s.PlayTime);
                        }
                        // SlowToFastToSlow splits the move into two halves of equal time, each
                        // covering half the distance. The first accelerates from 0.5*jiansu; the
                        // second starts at v22, the speed reached at the midpoint, and
                        // decelerates. Example: 100 over 2 s gives v11 25, aa1 50, v22 75 and aa2
                        // -50; each half adds 50.
                        double v11 = 0.5 * jiansu;
                        double halfp = point10point3distance * 0.5;
                        double t = s.PlayTime * 0.5;
                        double aa1 = Math.Round((halfp - v11 * t) * 2 / (t * t), 4);
                        double halfp2 = point10point3distance * 0.5;
                        double t2 = s.PlayTime * 0.5;
                        double v22 = v11 + aa1 * t;
                        double aa2 = Math.Round((halfp2 - v22 * t2) * 2 / (t2 * t2), 4);
                        // timestring1 stops the first phase at the midpoint time t. timestring1r
                        // counts time past the midpoint and stays 0 before it. Their parts add up
                        // to one continuous distance curve.
                        string timestring1 = string.Format("min({0:F4},{1})", t, shiji);
                        string parta1 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v11, aa1, timestring1);
                        string timestring1r = string.Format("max(0,{0}-{1:F4})", shiji, t);
                        string parta2 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v22, aa2, timestring1r);
                        chabu = "(" + parta1 + "+" + parta2 + ")";
                        if (s.GoAndBack && Helps.Count(lab) == 0)
                        {
                            // The return-leg versions subtract PlayTime once more, so the same
                            // two-phase curve restarts when the return leg begins.
                            timestring1 = string.Format("min({0},{1}-{2})", t, shiji, s.PlayTime);
                            parta1 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v11, aa1, timestring1);
                            timestring1r = string.Format("max(0,{0}-{1:F4}-{2})", shiji, t, s.PlayTime);
                            parta2 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v22, aa2, timestring1r);
                            chabuback = "(" + parta1 + "+" + parta2 + ")";
                        }
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.FastToSlowToFast)
                    {
                        if (!s.RepeartMove && !s.GoAndBack)
                        {
                            shiji = string.Format("min(t-{0},{1})", s.SkipTime, s.PlayTime);
                        }
                        // FastToSlowToFast mirrors the previous style. Example: 100 over 2 s gives
                        // v11 100, aa1 -100, v22 0 and aa2 100, so the speed falls to 0 at the
                        // midpoint and rises again; each half adds 50.
                        double v11 = 2 * jiansu;
                        double halfp = point10point3distance * 0.5;
                        double t = s.PlayTime * 0.5;
                        double aa1 = Math.Round((halfp - v11 * t) * 2 / (t * t), 4);
                        double halfp2 = point10point3distance * 0.5;
                        double t2 = s.PlayTime * 0.5;
                        double v22 = v11 + aa1 * t;
                        double aa2 = Math.Round((halfp2 - v22 * t2) * 2 / (t2 * t2), 4);
                        string timestring1 = string.Format("min({0:F4},{1})", t, shiji);
                        string parta1 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v11, aa1, timestring1);
                        string timestring1r = string.Format("max(0,{0}-{1:F4})", shiji, t);
                        string parta2 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v22, aa2, timestring1r);
                        chabu = "(" + parta1 + "+" + parta2 + ")";
                        if (s.GoAndBack && Helps.Count(lab) == 0)
                        {
                            timestring1 = string.Format("min({0:F4},{1}-{2:F4})", t, shiji, s.PlayTime);
                            parta1 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v11, aa1, timestring1);
                            timestring1r = string.Format("max(0,{0}-{1:F4}-{2:F4})", shiji, t, s.PlayTime);
                            parta2 = string.Format("({0:F4}*{2}+{1:F4}*{2}*{2}/2)", v22, aa2, timestring1r);
                            chabuback = "(" + parta1 + "+" + parta2 + ")";
                        }
                    }
                    string poins1 = "";
                    string poins2 = "";
                    // fd evaluates numeric expressions after t has been replaced by d. This gives
                    // the layer's position when the end stage takes over.
                    mymathhelper.FormulaDeal fd = new mymathhelper.FormulaDeal();
                    // Go-and-back: poins1/poins2 describe the outward leg from point1. The points
                    // are then swapped and the angle recomputed, so points1/points2 describe the
                    // return leg starting at the original end and using chabuback.
                    if (s.GoAndBack && Helps.Count(lab) == 0)
                    {
                        reduce = (d - s.SkipTime) % (2 * s.PlayTime);
                        if (angle < 0)
                        {
                            angle += Math.PI * 2;
                        }
                        addspeed = Math.Round(Math.Cos(angle), 4);
                        addspeed2 = Math.Round(Math.Sin(angle), 4);
                        poins1 = string.Format(" {0}+{2}*({3})", point1.X, shiji, chabu, addspeed, s.PlayTime);
                        poins2 = string.Format(" {0}+{2}*({3})", point1.Y, shiji, chabu, addspeed2, s.PlayTime);
                        Point pointz = point1;
                        point1 = point3;
                        point3 = pointz;
                        angle = Math.Atan2(point3.Y - point1.Y, point3.X - point1.X);
                        if (angle < 0)
                        {
                            angle += Math.PI * 2;
                        }
                        addspeed = Math.Round(Math.Cos(angle), 4);
                        addspeed2 = Math.Round(Math.Sin(angle), 4);
                        string points1 = string.Format("{0}+{2}*({3})", point1.X, shiji, chabuback, addspeed, s.PlayTime, point10point3distance);
                        string points2 = string.Format("{0}+{2}*({3})", point1.Y, shiji, chabuback, addspeed2, s.PlayTime, point10point3distance);
                        // conditionstring3 is true during the first PlayTime of every 2*PlayTime
                        // cycle. Example: SkipTime 0 and PlayTime 2 at t = 3 give mod 3, which
                        // exceeds 2, so the return leg applies with 1 second elapsed.
                        string conditionstring3 = string.Format("lte(mod((t-{0}),2*{1}),{1})", s.SkipTime, s.PlayTime);
                        // cha tells whether d falls in an outward half of the cycle. It decides
                        // which leg's formula gives xpos/ypos.
                        bool cha = (d - s.SkipTime) % (2 * s.PlayTime) < s.PlayTime;
                        // With repetition the resting position comes from the leg active at d. The
                        // final expression keeps alternating legs for as long as it is evaluated.
                        if (s.RepeartMove && Helps.Count(lab) == 0)
                        {
                            if (cha)
                            {
                                xpos = fd.SpiltExpression(poins1.Replace("t", d.ToString()));
                                ypos = fd.SpiltExpression(poins2.Replace("t", d.ToString()));
                            }
                            else
                            {
                                xpos = fd.SpiltExpression(points1.Replace("t", d.ToString()));
                                ypos = fd.SpiltExpression(points2.Replace("t", d.ToString()));
                            }
                            poins1 = string.Format(" if({0},{1},{2})", conditionstring3, poins1, points1);
                            poins2 = string.Format(" if({0}, {1},{2})", conditionstring3, poins2, points2);
                        }
                        else
                        {
                            // Without repetition an outward d uses the outward formula. Any other
                            // d uses point3, which after the swap holds the original start point.
                            if (cha)
                            {
                                xpos = fd.SpiltExpression(poins1.Replace("t", d.ToString()));
                                ypos = fd.SpiltExpression(poins2.Replace("t", d.ToString()));
                            }
                            else
                            {
                                xpos = point3.X.ToString();
                                ypos = point3.Y.ToString();
                            }
                            // Without repetition the movement runs one round trip. After t =
                            // 2*PlayTime + SkipTime the expression holds xpos. Example: SkipTime 1
                            // and PlayTime 2 alternate legs until t = 5, then keep the resting
                            // value.
                            points1 = string.Format("if(lte(t,{0}),{1},{2})", s.PlayTime * 2 + s.SkipTime, points1, xpos);
                            points2 = string.Format("if(lte(t,{0}),{1},{2})", s.PlayTime * 2 + s.SkipTime, points2, ypos);
                            poins1 = string.Format("if({0}*lte(t,{3}),{1},{2})", conditionstring3, poins1, points1, s.PlayTime * 2 + s.SkipTime);
                            poins2 = string.Format("if({0}*lte(t,{3}),{1},{2})", conditionstring3, poins2, points2, s.PlayTime * 2 + s.SkipTime);
                        }
                    }
                    else
                    {
                        // One-way movement is clamped at the end coordinate. max is used when the
                        // axis component is negative and min otherwise, so the layer stops at
                        // point3. Example: moving left from 100 to 40 with cosine -0.6 gives
                        // max(40, 100+chabu*(-0.6)).
                        if (addspeed < 0)
                        {
                            poins1 = string.Format("max({2},{0}+{3}*({1}))", point1.X, addspeed, point3.X, chabu);
                            // Like the other axis branches, this one substitutes d for t.
                            xpos = fd.SpiltExpression(poins1.Replace("t", d.ToString()));
                        }
                        else
                        {
                            poins1 = string.Format("min({2},{0}+{3}*({1}))", point1.X, addspeed, point3.X, chabu);
                            xpos = fd.SpiltExpression(poins1.Replace("t", d.ToString()));
                        }
                        if (addspeed2 < 0)
                        {
                            poins2 = string.Format("max({3},{0}+{1}*({2}))", point1.Y, chabu, addspeed2, point3.Y);
                            ypos = fd.SpiltExpression(poins2.Replace("t", d.ToString()));
                        }
                        else
                        {
                            poins2 = string.Format("min({3},{0}+{1}*({2}))", point1.Y, chabu, addspeed2, point3.Y);
                            ypos = fd.SpiltExpression(poins2.Replace("t", d.ToString()));
                        }
                    }
                    // t1 starts at the end of the start animation, and each later move begins its
                    // own SkipTime after the previous one ends. point33, xpos, ypos and both flags
                    // go to MakeAfterStartMove by ref, so it can advance the chain's current point
                    // and resting position.
                    double t1 = s.SkipTime + s.PlayTime;
                    string calone = "";
                    string calone2 = "";
                    Point point33 = point3.DeepClone();
                    foreach (MoveAnimation p in lab)
                    {
                        StringPoint onepoint = MakeAfterStartMove(p, f, parentpaper, t1, d, ref point33, ref xpos, ref ypos, ref ischandex, ref ischandey);
                        // The first move wraps the start expression as if(lte(t,t1+SkipTime),
                        // start, ...). When more moves follow, its expression holds until the next
                        // move begins, and a literal "{0}" is left for that move to fill. The last
                        // move fills the hole with its own expression. Example: t1 3, move A (Skip
                        // 1, Play 2), move B (Skip 0.5) give
                        // if(lte(t,4),start,if(lte(t,6.5),A,B)).
                        if (p == lab[0])
                        {
                            if (p == lab.Last())
                            {
                                calone = string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime, 1), poins1, onepoint.X);
                                calone2 = string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime, 1), poins2, onepoint.Y);
                            }
                            else
                            {
                                // um is the next move's SkipTime. Adding it keeps the current
                                // move's final expression in force through the gap before the next
                                // move starts.
                                double um = lab[lab.IndexOf(p) + 1].SkipTime;
                                calone = string.Format("if(lte(t,{0}),{1},{2})", t1 + p.SkipTime, poins1, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.X, "{0}"));
                                calone2 = string.Format("if(lte(t,{0}),{1},{2})", t1 + p.SkipTime, poins2, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.Y, "{0}"));
                            }
                        }
                        else
                        {
                            if (p == lab.Last())
                            {
                                calone = string.Format(calone, onepoint.X);
                                calone2 = string.Format(calone2, onepoint.Y);
                            }
                            else
                            {
                                double um = lab[lab.IndexOf(p) + 1].SkipTime;
                                calone = string.Format(calone, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.X, "{0}"));
                                calone2 = string.Format(calone2, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.Y, "{0}"));
                            }
                        }
                        // t1 advances by this move's skip and play times, so the next move's
                        // thresholds are measured from the end of this one.
                        t1 += p.SkipTime + p.PlayTime;
                    }
                    // calone stays empty when lab has no moves, and the start expressions are then
                    // used as they are.
                    if (calone != "")
                    {
                        poins1 = calone;
                        poins2 = calone2;
                    }
                    // From c onward the end-stage expression replaces the chain. Its "{0}" is
                    // filled with xend/yend once the end stage has run.
                    string fstring1 = string.Format("gte(t,{0})", c);
                    xcalstring = string.Format("if({0},{2},{1})", fstring1, poins1, "{0}");
                    ycalstring = string.Format("if({0},{2},{1})", fstring1, poins2, "{0}");
                }
                else
                {
                    // A start animation without movement still chains later moves, with the fixed
                    // X and Y as the value before the first of them.
                    string fd1 = f.X.ToString();
                    string fd2 = f.Y.ToString();
                    double t1 = s.SkipTime + s.PlayTime;
                    string calone = "";
                    string calone2 = "";
                    Point point33 = new Point(f.X, f.Y);
                    foreach (MoveAnimation p in lab)
                    {
                        StringPoint onepoint = MakeAfterStartMove(p, f, parentpaper, t1, d, ref point33, ref xpos, ref ypos, ref ischandex, ref ischandey);
                        if (p == lab[0])
                        {
                            if (p == lab.Last())
                            {
                                calone = string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime, 1), fd1, onepoint.X);
                                calone2 = string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime, 1), fd2, onepoint.Y);
                            }
                            else
                            {
                                double um = lab[lab.IndexOf(p) + 1].SkipTime;
                                calone = string.Format("if(lte(t,{0}),{1},{2})", t1 + p.SkipTime, fd1, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.X, "{0}"));
                                calone2 = string.Format("if(lte(t,{0}),{1},{2})", t1 + p.SkipTime, fd2, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.Y, "{0}"));
                            }
                        }
                        else
                        {
                            if (p == lab.Last())
                            {
                                calone = string.Format(calone, onepoint.X);
                                calone2 = string.Format(calone2, onepoint.Y);
                            }
                            else
                            {
                                double um = lab[lab.IndexOf(p) + 1].SkipTime;
                                calone = string.Format(calone, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.X, "{0}"));
                                calone2 = string.Format(calone2, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.Y, "{0}"));
                            }
                        }
                        t1 += p.SkipTime + p.PlayTime;
                    }
                    if (calone != "")
                    {
                        fd1 = calone;
                        fd2 = calone2;
                    }
                    string fstring1 = string.Format("gte(t,{0})", c);
                    xcalstring = string.Format("if({0},{2},{1})", fstring1, fd1, "{0}");
                    ycalstring = string.Format("if({0},{2},{1})", fstring1, fd2, "{0}");
                }
                // Start zoom is built only when StartHorizontalZoom, rounded to 4 places, differs
                // from 1. It writes a pad or scale step plus a zoompan step into m, counting
                // output frames on at an assumed 24 per second.
                if (Math.Round(s.StartHorizontalZoom, 4) != 1)
                {
                    string offsetX = "0";
                    string offsetY = "0";
                    // offsetX/offsetY place the layer on the padded canvas by alignment, with 0
                    // meaning left or top. dx/dy keep zoompan's window anchored the same way.
                    // Since the window is iw/zoom wide, centring subtracts half of it from iw/2.
                    if (s.ZoomHorizontalAlignment == HorizontalAlignment.Center)
                    {
                        offsetX = "(ow-iw)*0.5";
                    }
                    else if (s.ZoomHorizontalAlignment == HorizontalAlignment.Right)
                    {
                        offsetX = "ow-iw";
                    }
                    if (s.ZoomVerticalAlignment == VerticalAlignment.Center)
                    {
                        offsetY = "(oh-ih)*0.5";
                    }
                    else if (s.ZoomVerticalAlignment == VerticalAlignment.Bottom)
                    {
                        offsetY = "oh-ih";
                    }

                    string dx = "0";
                    string dy = "0";
                    if (s.ZoomHorizontalAlignment == HorizontalAlignment.Center)
                    {
                        dx = "iw*0.5-(iw/zoom*0.5)";
                    }
                    else if (s.ZoomHorizontalAlignment == HorizontalAlignment.Right)
                    {
                        dx = "iw-iw/zoom";
                    }
                    if (s.ZoomVerticalAlignment == VerticalAlignment.Center)
                    {
                        dy = "ih*0.5-(ih/zoom*0.5)";
                    }
                    else if (s.ZoomVerticalAlignment == VerticalAlignment.Bottom)
                    {
                        dy = "ih-ih/zoom";
                    }
                    double parentspeed = Math.Round(s.StartHorizontalZoom, 4);
                    double speedmax = 10;
                    int frame = 24;
                    double add = 1;
                    // frameframe is the output frame at which the zoom starts to change. Example:
                    // SkipTime 1.5 at 24 frames gives 36; before that the zoom holds its starting
                    // value.
                    int frameframe = (int)(frame * s.SkipTime);
                    string zoomstring = "1";
                    double startspeed = 0;
                    double accel = 1;
                    // Short zooms (PlayTime of 1 s or less) and top-left anchoring take the direct
                    // path, where sizes follow straight from the zoom factor.
                    if (s.PlayTime <= 1 || (s.ZoomHorizontalAlignment == HorizontalAlignment.Left && s.ZoomVerticalAlignment == VerticalAlignment.Top))
                    {
                        // A factor below 1 pads the canvas to 1/factor times the layer, rounded to
                        // even sizes. Zoom climbs from 1 to speedmax by add per frame, and the
                        // output stays layer-sized. Example: factor 0.5 with PlayTime 1 gives
                        // speedmax 2 and add 0.0417, and a 200x100 layer is padded to 400x200.
                        if (parentspeed < 1)
                        {
                            speedmax = Math.Round(1 / parentspeed, 4);
                            add = Math.Round((speedmax - 1) / (s.PlayTime * frame), 4);
                            zoomstring = string.Format("if(lte(on,{6}),1,min(pzoom+{8},{3}))", f.Width * speedmax, f.Height * speedmax, startspeed, speedmax, f.Width, f.Height, frameframe, frame, add);
                            m = string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", Math.Round(f.Width * speedmax / 2, 0) * 2, Math.Round(f.Height * speedmax / 2, 0) * 2, startspeed, speedmax, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        }
                        else
                        {
                            // A factor above 1 scales the layer up by the factor, truncated to
                            // whole pixels. Zoom starts at speedmax and falls by add per frame to
                            // 1. Example: factor 1.5 with PlayTime 1 gives add = round(0.5/24 +
                            // 0.001, 4) = 0.0218.
                            speedmax = parentspeed;
                            add = Math.Round((speedmax - 1) / (s.PlayTime * frame) + 0.001, 4);
                            zoomstring = string.Format("if(lte(on,{6}),{3},max(pzoom-{2},1))", f.Width * speedmax, f.Height * speedmax, add, speedmax, f.Width, f.Height, frameframe);
                            m = string.Format("scale={0}:{1},zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", (int)(f.Width * speedmax), (int)(f.Height * speedmax), startspeed, speedmax, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        }
                    }
                    else if (parentspeed < 1)
                    {
                        // Longer zooms below 1 size the canvas with Helps.FitTosize against
                        // 9600x9600. speed is the canvas-to-layer width ratio, capped at 10, and
                        // zoom climbs from speed*factor to speed. Example: a ratio of 4 and factor
                        // 0.5 give a start of 2, an end of 4 and add = 2/(PlayTime*24).
                        Size sizep = Helps.FitTosize(new Size(f.Width, f.Height), new Size(9600, 9600));
                        sizep = new Size((int)sizep.Width, (int)sizep.Height);
                        Size sizep2 = sizep.DeepClone();
                        double speed = Math.Round(sizep.Width / f.Width, 4);
                        bool sc = false;
                        if (speed > 10)
                        {
                            sizep2 = new Size((int)(sizep.Width / 10), (int)(sizep.Height / 10));
                            sc = true;
                            speed = 10;
                        }
                        double parentspeed2 = Math.Round(speed * parentspeed, 4);
                        sizep = new Size((int)sizep.Width, (int)sizep.Height);
                        add = (speed - parentspeed2) / (s.PlayTime * frame);
                        zoomstring = string.Format("if(lte(on,{6}),{9},min(pzoom+{8},{3}))", f.Width * speedmax, f.Height * speedmax, startspeed, speed, f.Width, f.Height, frameframe, frame, add, parentspeed2);
                        m = string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", sizep.Width, sizep.Height, startspeed, speedmax, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        // When the ratio was capped, a scale to one tenth of the canvas size is
                        // put in front of the pad and zoompan steps.
                        if (sc)
                        {
                            m = string.Format("scale={0}:{1},{2}", sizep2.Width, sizep2.Height, m);
                        }
                    }
                    else
                    {
                        // Longer zooms above 1 multiply the canvas ratio by the factor, capped at
                        // 10, to get parentspeed1. Zoom then falls from parentspeed1 to speedmax1
                        // = parentspeed1/factor. Example: a ratio of 4 and factor 2 give 8 falling
                        // to 4.
                        Size parentsize = Helps.FitTosize(new Size(f.Width, f.Height), new Size(9600, 9600));
                        parentsize = new Size((int)parentsize.Width, (int)parentsize.Height);
                        Size parentsize2 = parentsize.DeepClone();
                        double parentspeed1 = Math.Round(parentsize.Width / f.Width * parentspeed, 4);
                        bool sc = false;
                        if (parentspeed1 > 10)
                        {
                            parentsize2 = new Size((int)(parentsize.Width / 10 * parentspeed), (int)(parentsize.Height / 10 * parentspeed));
                            sc = true;
                            parentspeed1 = 10;
                        }
                        double speedmax1 = Math.Round(parentspeed1 / parentspeed, 4);
                        // An odd canvas width or height is raised by one, so the pad step always
                        // gets even dimensions.
                        if (parentsize.Width % 2 == 1) { parentsize.Width += 1; }
                        if (parentsize.Height % 2 == 1) { parentsize.Height += 1; }
                        add = (parentspeed1 - speedmax1) / (s.PlayTime * frame);
                        accel = Math.Round((parentspeed1 - speedmax1 - startspeed * s.PlayTime) * 2 / (s.PlayTime * s.PlayTime), 4);
                        zoomstring = string.Format("if(lte(on,{6}),{3},max(max(zoom,pzoom)-{2},{7}))", 0, 0, add, parentspeed1, f.Width, f.Height, frameframe, speedmax1);
                        m = string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", parentsize.Width, parentsize.Height, startspeed, 0, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        if (sc)
                        {
                            m = string.Format("scale={0}:{1},{2}", parentsize2.Width, parentsize2.Height, m);
                        }
                    }
                }
            }
            else
            {
                // With no start animation, later moves are timed from the start SkipTime alone
                // rather than from skip plus play time.
                string fd1 = f.X.ToString();
                string fd2 = f.Y.ToString();
                double t1 = f.StartAnimation.SkipTime;
                List<AnimationBase> lab = f.AfterStartAnimations.Where(p => p.GetType() == typeof(MoveAnimation)).ToList();
                string calone = "";
                string calone2 = "";
                Point point33 = new Point(f.X, f.Y);
                foreach (MoveAnimation p in lab)
                {
                    StringPoint onepoint = MakeAfterStartMove(p, f, parentpaper, t1, d, ref point33, ref xpos, ref ypos, ref ischandex, ref ischandey);
                    if (p == lab[0])
                    {
                        if (p == lab.Last())
                        {
                            calone = string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime, 1), fd1, onepoint.X);
                            calone2 = string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime, 1), fd2, onepoint.Y);
                        }
                        else
                        {
                            double um = lab[lab.IndexOf(p) + 1].SkipTime;
                            calone = string.Format("if(lte(t,{0}),{1},{2})", t1 + p.SkipTime, fd1, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.X, "{0}"));
                            calone2 = string.Format("if(lte(t,{0}),{1},{2})", t1 + p.SkipTime, fd2, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.Y, "{0}"));
                        }
                    }
                    else
                    {
                        if (p == lab.Last())
                        {
                            calone = string.Format(calone, onepoint.X);
                            calone2 = string.Format(calone2, onepoint.Y);
                        }
                        else
                        {
                            double um = lab[lab.IndexOf(p) + 1].SkipTime;
                            calone = string.Format(calone, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.X, "{0}"));
                            calone2 = string.Format(calone2, string.Format("if(lte(t,{0}),{1},{2})", Math.Round(t1 + p.SkipTime + p.PlayTime + um, 1), onepoint.Y, "{0}"));
                        }
                    }
                    t1 += p.SkipTime + p.PlayTime;
                }
                if (calone != "")
                {
                    fd1 = calone;
                    fd2 = calone2;
                }
                string fstring1 = string.Format("gte(t,{0})", c);
                xcalstring = string.Format("if({0},{2},{1})", fstring1, fd1, "{0}");
                ycalstring = string.Format("if({0},{2},{1})", fstring1, fd2, "{0}");
            }
            // End stage: fade-out or edge mask, exit movement and end zoom, all timed from d and
            // starting at the resting position xpos/ypos.
            if (f.EndAnimation.HasAnimation())
            {
                LayerStartAndEndAnimation s = f.EndAnimation;
                if (s.Fade != FadeEnum.None)
                {
                    if (s.Fade == FadeEnum.Normal)
                    {
                        // Example: d 8 and PlayTime 2 give fade=t=out:st=8:d=2:alpha=1.
                        xl = "fade=t=out:st={0}:d={1}:alpha=1";
                        xl = string.Format(xl, d, s.PlayTime);
                    }
                    else if (s.Fade == FadeEnum.Left)
                    {
                        // The end masks reverse the start masks: the ramp term is no longer one
                        // minus the distance, so the moving front leaves alpha 0 behind it. Values
                        // are rounded to 2 places. Example Left: Width 200, FadeDeap 50, PlayTime
                        // 2, d 8. At T = 9 the front is at X 100; X 50 gives 0, X 150 half and X
                        // 250 full alpha.
                        double a = Math.Round(f.Width * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(f.Width / s.PlayTime, 2);
                        yl = "clip({3}*(X-(T-{2})*{0})/{1},0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.Right)
                    {
                        double a = Math.Round(f.Width * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(f.Width / s.PlayTime, 2);
                        yl = "clip({3}*((W-X-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.Top)
                    {
                        double a = Math.Round(f.Height * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(f.Height / s.PlayTime, 2);
                        yl = "clip({3}*((Y-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.Bottom)
                    {
                        double a = Math.Round(f.Height * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(f.Height / s.PlayTime, 2);
                        yl = "clip({3}*((H-Y-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.LeftTop)
                    {
                        // The diagonal end masks follow the start formulas with the larger side as
                        // travel length, clearing from the named corner.
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 2);
                        yl = "clip({3}*(((X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.RightTop)
                    {
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 2);
                        yl = "clip({3}*(((W-X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.RightBottom)
                    {
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 2);
                        yl = "clip({3}*(((H+W-X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.LeftBottom)
                    {
                        double a = Math.Round(Math.Max(f.Height, f.Width) * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(Math.Max(f.Height, f.Width) / s.PlayTime, 2);
                        yl = "clip({3}*(((H+X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.CircleLeftTop)
                    {
                        // CircleLeftTop at the end grows a transparent quarter circle from the
                        // top-left corner at the diagonal divided by PlayTime.
                        double a = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) / s.PlayTime, 2);
                        yl = "clip({3}*(((X^2+Y^2)^0.5-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.CircleCenter)
                    {
                        // CircleCenter at the end uses the same aspect scaling by k as the start,
                        // but the circle that grows from the middle is transparent.
                        double a = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) * s.FadeDeap / 100, 2);
                        double c1 = Math.Round(Math.Sqrt(f.Height * f.Height + f.Width * f.Width) / s.PlayTime / 2, 2);
                        if (f.Width > f.Height)
                        {
                            double k = Math.Round((double)f.Width / (double)f.Height, 4);
                            yl = "clip({5}*((((W/{2}-X/{3})^2+(H/2-Y)^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            yl = string.Format(yl, c1, Math.Max(a, 1), k * 2, k, d, alpha);
                        }
                        else
                        {
                            double k = Math.Round((double)2 * f.Height / (double)f.Width, 4);
                            yl = "clip({5}*((((W/2-X)^2+(H/{2}-Y/{3})^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            yl = string.Format(yl, c1, Math.Max(a, 1), k * 2, k, d, alpha);
                        }
                    }
                    else if (s.Fade == FadeEnum.RectangleCenterH)
                    {
                        // RectangleCenterH at the end closes from both side edges inward. Pixels
                        // within c1*(T-d) of the left or right edge get 0, with a ramp of width a
                        // inside that. Example: Width 200, PlayTime 2 gives c1 50, so one second
                        // in, X below 50 or above 150 is transparent.
                        double a = Math.Round(f.Width * s.FadeDeap / 100, 4);
                        double c1 = Math.Round(f.Width / s.PlayTime / 2, 4);
                        // This mask uses the {3} placeholder for the target alpha.
                        yl = "if(lte(X,{0}*(T-{2})),0,if(gte(X,W-{0}*(T-{2})),0,if(lte(X,W/2),clip({3}*(X-{0}*(T-{2}))/{1},0,{3}),clip({3}*(W-X-{0}*(T-{2}))/{1},0,{3}))))";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.RectangleCenterV)
                    {
                        // RectangleCenterV closes the same way from the top and bottom edges.
                        double a = Math.Round(f.Height * s.FadeDeap / 100, 4);
                        double c1 = Math.Round(f.Height / s.PlayTime / 2, 4);
                        yl = "if(lte(Y,{0}*(T-{2})),0,if(gte(Y,H-{0}*(T-{2})),0,if(lte(Y,H/2),clip({3}*(Y-{0}*(T-{2}))/{1},0,{3}),clip({3}*(H-Y-{0}*(T-{2}))/{1},0,{3}))))";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.WindowH)
                    {
                        // WindowH at the end clears each 20-pixel column separately, at
                        // 20/PlayTime pixels per second.
                        double a = Math.Round(20 * s.FadeDeap / 100, 4);
                        double c1 = Math.Round(20 / s.PlayTime, 2);
                        yl = "clip({3}*((mod(X,20)-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                    else if (s.Fade == FadeEnum.WindowV)
                    {
                        double a = Math.Round(20 * s.FadeDeap / 100, 4);
                        double c1 = Math.Round(20 / s.PlayTime, 2);
                        yl = "clip({3}*((mod(Y,20)-(T-{2})*{0})/{1}),0,{3})";
                        yl = string.Format(yl, c1, a, d, alpha);
                    }
                }
                // The exit move starts from the resting position, so xpos and ypos must parse as
                // plain numbers here. EndPosition's x/X and y/Y tokens become these resting
                // values, not the layer's own X and Y.
                if (s.Direction != DirectionEnum.None)
                {
                    Point point1 = new Point(double.Parse(xpos), double.Parse(ypos));
                    string np3 = s.EndPosition.Replace("x", xpos).Replace("X", xpos).Replace("Y", ypos).Replace("y", ypos).Replace("W", parentpaper.Width.ToString()).Replace("w", f.Width.ToString()).Replace("H", parentpaper.Height.ToString()).Replace("h", f.Height.ToString());
                    string[] npds3 = np3.Split(',');
                    double np3x = 0.0;
                    double np3y = 0.0;
                    Point point3 = new Point();
                    // As in the start stage, when both end parts are not plain numbers they are
                    // evaluated through FormulaDeal.
                    if (double.TryParse(npds3[0], out np3x) && double.TryParse(npds3[1], out np3y))
                    {
                        point3 = new Point(np3x, np3y);
                    }
                    else
                    {
                        point3 = new Point((new mymathhelper.FormulaDeal()).ExpressionToDouble(npds3[0]), (new mymathhelper.FormulaDeal()).ExpressionToDouble(npds3[1]));
                    }
                    if (point3.X != point1.X)
                    {
                        ischandex = true;
                    }
                    if (point3.Y != point1.Y)
                    {
                        ischandey = true;
                    }
                    // Distance and angle are computed as for the start move, but the end stage
                    // uses the unrounded cosine and sine only when building xend/yend.
                    double point10point3distance = Math.Sqrt(Math.Pow(point3.X - point1.X, 2) + Math.Pow(point3.Y - point1.Y, 2));
                    double angle = Math.Atan2(point3.Y - point1.Y, point3.X - point1.X);
                    if (angle < 0)
                    {
                        angle += Math.PI * 2;
                    }
                    // shiji counts time since d. The linear default has no cap here, and unlike
                    // the start stage the speeds and accelerations are not rounded.
                    string shiji = string.Format("(t-{0})", d);
                    double jiansu = point10point3distance / s.PlayTime;
                    string chabu = string.Format("{0}*{1}", shiji, point10point3distance / s.PlayTime);
                    if (s.SpeedStyle == SpeedStyleEnum.SlowToFast)
                    {
                        //慢-快
                        double v1 = 0.5 * jiansu;
                        double a1 = (point10point3distance - v1 * s.PlayTime) * 2 / (s.PlayTime * s.PlayTime);
                        chabu = string.Format("({0}*{2}+{1}*{2}*{2}/2)", v1, a1, shiji);
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.FastToSlow)
                    {
                        //快-慢
                        shiji = string.Format("min(t-{0},{1})", d, s.PlayTime);
                        // FastToSlow at the end caps elapsed time at PlayTime, so the layer stops
                        // where its speed reaches 0. Example: distance 100 over 2 s gives v1 100
                        // and a1 -50.
                        double v1 = 2 * jiansu;
                        double a1 = (point10point3distance - v1 * s.PlayTime) * 2 / (s.PlayTime * s.PlayTime);
                        chabu = string.Format("({0}*{2}+{1}*{2}*{2}/2)", v1, a1, shiji);
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.SlowToFastToSlow)
                    {
                        // The two-phase end styles also cap time at PlayTime and split the
                        // distance evenly between the two halves, as the start versions do.
                        shiji = string.Format("min(t-{0},{1})", d, s.PlayTime);
                        double v11 = 0.5 * jiansu;
                        double halfp = point10point3distance * 0.5;
                        double t = s.PlayTime * 0.5;
                        double aa1 = (halfp - v11 * t) * 2 / (t * t);
                        double halfp2 = point10point3distance * 0.5;
                        double t2 = s.PlayTime * 0.5;
                        double v22 = v11 + aa1 * t;
                        double aa2 = (halfp2 - v22 * t2) * 2 / (t2 * t2);
                        string timestring1 = string.Format("min({0},{1})", t, shiji);
                        string parta1 = string.Format("({0}*{2}+{1}*{2}*{2}/2)", v11, aa1, timestring1);
                        string timestring1r = string.Format("max(0,{0}-{1})", shiji, t);
                        string parta2 = string.Format("({0}*{2}+{1}*{2}*{2}/2)", v22, aa2, timestring1r);
                        chabu = "(" + parta1 + "+" + parta2 + ")";
                    }
                    else if (s.SpeedStyle == SpeedStyleEnum.FastToSlowToFast)
                    {
                        shiji = string.Format("min(t-{0},{1})", d, s.PlayTime);
                        double v11 = 2 * jiansu;
                        double halfp = point10point3distance * 0.5;
                        double t = s.PlayTime * 0.5;
                        double aa1 = (halfp - v11 * t) * 2 / (t * t);
                        double halfp2 = point10point3distance * 0.5;
                        double t2 = s.PlayTime * 0.5;
                        double v22 = v11 + aa1 * t;
                        double aa2 = (halfp2 - v22 * t2) * 2 / (t2 * t2);
                        string timestring1 = string.Format("min({0},{1})", t, shiji);
                        string parta1 = string.Format("({0}*{2}+{1}*{2}*{2}/2)", v11, aa1, timestring1);
                        string timestring1r = string.Format("max(0,{0}-{1})", shiji, t);
                        string parta2 = string.Format("({0}*{2}+{1}*{2}*{2}/2)", v22, aa2, timestring1r);
                        chabu = "(" + parta1 + "+" + parta2 + ")";
                    }
                    // xend adds the covered distance times the cosine (3 places) to xpos; yend
                    // uses the sine. Example: leaving (100,100) for (100,300) gives cosine 0 and
                    // sine 1, so only y changes.
                    xend = string.Format("{0}+{1}*({2})", xpos, chabu, Math.Round(Math.Cos(angle), 3));
                    yend = string.Format("{0}+{1}*({2})", ypos, chabu, Math.Round(Math.Sin(angle), 3));
                }
                else
                {
                    // With an end animation but no end move, the layer stays at its resting
                    // position from c to ee and is hidden after that.
                    xend = string.Format("if(between(t,{0},{1}),{2},NAN)", c, ee, xpos);
                    yend = string.Format("if(between(t,{0},{1}),{2},NAN)", c, ee, ypos);
                }
                // End zoom mirrors the start zoom but counts output frames at 25 per second from
                // d, and each direction is reversed. Every piece is appended to m after a comma so
                // that it follows any start zoom.
                if (Math.Round(s.StartHorizontalZoom, 4) != 1)
                {
                    string offsetX = "0";
                    string offsetY = "0";
                    if (s.ZoomHorizontalAlignment == HorizontalAlignment.Center)
                    {
                        offsetX = "(ow-iw)*0.5";
                    }
                    else if (s.ZoomHorizontalAlignment == HorizontalAlignment.Right)
                    {
                        offsetX = "ow-iw";
                    }
                    if (s.ZoomVerticalAlignment == VerticalAlignment.Center)
                    {
                        offsetY = "(oh-ih)*0.5";
                    }
                    else if (s.ZoomVerticalAlignment == VerticalAlignment.Bottom)
                    {
                        offsetY = "oh-ih";
                    }

                    string dx = "0";
                    string dy = "0";
                    if (s.ZoomHorizontalAlignment == HorizontalAlignment.Center)
                    {
                        dx = "iw*0.5-(iw/zoom*0.5)";
                    }
                    else if (s.ZoomHorizontalAlignment == HorizontalAlignment.Right)
                    {
                        dx = "iw-iw/zoom";
                    }
                    if (s.ZoomVerticalAlignment == VerticalAlignment.Center)
                    {
                        dy = "ih*0.5-(ih/zoom*0.5)";
                    }
                    else if (s.ZoomVerticalAlignment == VerticalAlignment.Bottom)
                    {
                        dy = "ih-ih/zoom";
                    }
                    double parentspeed = Math.Round(s.StartHorizontalZoom,4);
                    double speedmax = 10;
                    int frame = 25;
                    double add = 1;
                    int frameframe = (int)(frame * d);
                    string zoomstring = "1";
                    double startspeed = 0;
                    double accel = 1;
                    if (s.PlayTime <= 1||(s.ZoomHorizontalAlignment == HorizontalAlignment.Left && s.ZoomVerticalAlignment == VerticalAlignment.Top))
                    {
                        // A factor below 1 at the end: zoom starts at speedmax and falls by add
                        // per frame to 1 on the canvas padded to speedmax times the layer.
                        if (parentspeed < 1)
                        {
                            speedmax = Math.Round(1 / parentspeed, 4);
                            add = Math.Round((speedmax - 1) / (s.PlayTime * frame), 4);
                            zoomstring = string.Format("if(lte(on,{6}),{3},max(pzoom-{8},1))", f.Width * speedmax, f.Height * speedmax, startspeed, speedmax, f.Width, f.Height, frameframe, frame, add);
                            if (m != "") { m += ","; }
                            m += string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", Math.Round(f.Width * speedmax / 2, 0) * 2, Math.Round(f.Height * speedmax / 2, 0) * 2, startspeed, speedmax, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        }
                        else
                        {
                            // A factor above 1 at the end: zoom climbs from 1 to speedmax on a
                            // layer scaled up by the factor.
                            speedmax = parentspeed;
                            add = Math.Round((speedmax - 1) / (s.PlayTime * frame), 4);
                            zoomstring = string.Format("if(lte(on,{6}),1,min(pzoom+{2},{3}))", f.Width * speedmax, f.Height * speedmax, add, speedmax, f.Width, f.Height, frameframe);
                            if (m != "") { m += ","; }
                            m += string.Format("scale={0}:{1},zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", f.Width * speedmax, f.Height * speedmax, startspeed, speedmax, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        }
                    }
                    else if (parentspeed < 1)
                    {
                        // Longer end zooms below 1: zoom falls from speed to speed*factor. The
                        // piece is built in n, optionally prefixed with the one-tenth scale, and
                        // then added to m.
                        Size sizep = Helps.FitTosize(new Size(f.Width, f.Height), new Size(9600, 9600));
                        sizep = new Size((int)sizep.Width, (int)sizep.Height);
                        Size sizep2 = sizep.DeepClone();
                        double speed = Math.Round(sizep.Width / f.Width, 4);
                        bool sc = false;
                        if (speed > 10)
                        {
                            sizep2 = new Size((int)(sizep.Width / 10), (int)(sizep.Height / 10));
                            sc = true;
                            speed = 10;
                        }
                        double parentspeed2 = Math.Round(speed * parentspeed, 4);
                        sizep = new Size((int)sizep.Width, (int)sizep.Height);
                        add = (speed - parentspeed2) / (s.PlayTime * frame);
                        zoomstring = string.Format("if(lte(on,{6}),{3},max(max(zoom,pzoom)-{2},{7}))", 0, 0, add, speed, f.Width, f.Height, frameframe, parentspeed2);
                        if (m != "") { m += ","; }
                        n += string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", sizep.Width, sizep.Height, startspeed, speedmax, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        if (sc)
                        {
                            n = string.Format("scale={0}:{1},{2}", sizep2.Width, sizep2.Height, n);
                        }
                        m += n;
                    }
                    else
                    {
                        // Longer end zooms above 1: zoom climbs from speedmax1 to parentspeed1 on
                        // an even-sized canvas. The piece goes through n into m.
                        Size parentsize = Helps.FitTosize(new Size(f.Width, f.Height), new Size(9600, 9600));
                        parentsize = new Size((int)parentsize.Width, (int)parentsize.Height);
                        Size parentsize2 = parentsize.DeepClone();
                        double parentspeed1 = Math.Round(parentsize.Width / f.Width * parentspeed, 4);
                        bool sc = false;
                        if (parentspeed1 > 10)
                        {
                            parentsize2 = new Size((int)(parentsize.Width / 10 * parentspeed), (int)(parentsize.Height / 10 * parentspeed));
                            sc = true;
                            parentspeed1 = 10;
                        }
                        double speedmax1 = Math.Round(parentspeed1 / parentspeed, 4);
                        if (parentsize.Width % 2 == 1) { parentsize.Width += 1; }
                        if (parentsize.Height % 2 == 1) { parentsize.Height += 1; }
                        add = (parentspeed1 - speedmax1) / (s.PlayTime * frame);
                        accel = Math.Round((parentspeed1 - speedmax1 - startspeed * s.PlayTime) * 2 / (s.PlayTime * s.PlayTime), 4);
                        zoomstring = string.Format("if(lte(on,{6}),{3},min(pzoom+{8},{9}))", f.Width * speedmax, f.Height * speedmax, startspeed, speedmax1, f.Width, f.Height, frameframe, frame, add, parentspeed1);
                        if (m != "") { m += ","; }
                        n += string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}", parentsize.Width, parentsize.Height, startspeed, 0, f.Width, f.Height, frameframe, frame, accel, offsetX, offsetY, zoomstring, dx, dy);
                        if (sc)
                        {
                            n = string.Format("scale={0}:{1},{2}", parentsize2.Width, parentsize2.Height, n);
                        }
                        m += n;
                    }
                }
            }
            else
            {
                // Without an end animation the layer keeps its resting position up to c and is
                // hidden after it. Example: c 8 gives if(lte(t,8),xpos,NAN).
                xend = string.Format("if(lte(t,{0}),{1},NAN)", c, xpos);
                yend = string.Format("if(lte(t,{0}),{1},NAN)", c, ypos);
            }
            // This fills the placeholder left by the start stage. Before c the chained start and
            // move expressions apply; from c on, xend/yend apply.
            xcalstring = string.Format(xcalstring, xend);
            ycalstring = string.Format(ycalstring, yend);
            // The layer's filter chain is joined in this order: fade-in, fade-out, zoom steps, and
            // finally the geq alpha step for inputs that already have alpha.
            if (xl != "")
            {
                if (fadeinandout != "")
                {
                    fadeinandout += "," + xl;
                }
                else
                {
                    fadeinandout = xl;
                }
            }
            if (m != "")
            {
                if (fadeinandout != "")
                {
                    fadeinandout += "," + m;
                }
                else
                {
                    fadeinandout = m;
                }
            }
            {
                // polym combines the two masks on one timeline: 0 before SkipTime, the start mask
                // during PlayTime, then the end mask or plain alpha. Example: SkipTime 1, PlayTime
                // 2 and d 8 give if(lte(T,1),0,if(lte(T,3),mask,if(lte(T,8),alpha,yl))).
                string polym = "";
                if (mask != "")
                {
                    polym = string.Format("if(lte(T,{0}),0,if(lte(T,{1}),{2},", f.StartAnimation.SkipTime, f.StartAnimation.SkipTime + f.StartAnimation.PlayTime, mask);
                    polym += "{0}))";
                }
                if (yl != "")
                {
                    // Before d the end mask gives full alpha. Wrapping it here means the end sweep
                    // only starts at d.
                    yl = string.Format("if(lte(T,{0}),{2},{1})", d, yl, alpha);
                }
                if (polym == "")
                {
                    if (yl != "")
                    {
                        polym = yl;
                    }
                }
                else
                {
                    if (yl != "")
                    {
                        polym = string.Format(polym, yl);
                    }
                    else
                    {
                        polym = string.Format(polym, alpha);
                    }
                }
                string premask = "";
                // premaskname is cleared first, so the out value is set on every path even when no
                // mask is built.
                premaskname = "";
                if (polym != "")
                {
                    // An input without alpha gets a separate graph. A black bgra source of the
                    // layer's size and MediaDuration has its alpha extracted and rewritten by
                    // polym with geq, then merged into the stream labelled with layername.
                    if (!hasalpha)
                    {
                        premaskname = string.Format("color=black:s={0}x{1}:d={2},format=bgra[{3}black];[{3}black]alphaextract,geq='{4}'[{3}black];[{3}][{3}black]alphamerge[{3}];", f.Width, f.Height, MediaDuration, layername, polym);
                    }
                    else
                    {
                        // An input with alpha is masked in place. geq keeps the r, g and b
                        // channels and replaces only a with polym, and this step joins the end of
                        // the filter chain.
                        premask = string.Format("geq='r=r(X,Y):g=g(X,Y):b=b(X,Y):a={0}'", polym);
                        if (fadeinandout != "")
                        {
                            fadeinandout += "," + premask;
                        }
                        else
                        {
                            fadeinandout = premask;
                        }
                    }
                }
                // A .mov layer with IsFolderMov replaces whatever premaskname was built above with
                // a nullsrc-and-overlay graph of the layer's size and duration.
                if (f.FilePath.EndsWith(".mov") && f.IsFolderMov)
                {
                    premaskname = string.Format("nullsrc=s={0}x{1}:duration={2}[{3}black];[{3}black][{3}]overlay[{3}];", f.Width, f.Height, f.MediaDuration, layername);
                }
                // With no start or end movement and no after-start animations of any type, the
                // position is fixed. Only x carries the visibility window, and the method returns
                // before the flag-based assembly below.
                if (f.StartAnimation.Direction == DirectionEnum.None)
                {
                    if (f.EndAnimation.Direction == DirectionEnum.None || (!f.EndAnimation.HasAnimation()))
                    {
                        if (Helps.Count(f.AfterStartAnimations) == 0)
                        {
                            // These cases are decided by whether the layer lasts the parent's full
                            // length and whether it starts at 0. Full length starting at 0 needs
                            // no window; starting at 0 hides after ee; full length with a delay
                            // shows after SkipTime; otherwise it shows between SkipTime and ee.
                            if (MediaDuration == parentpaper.CalCuteDurationPlus && f.StartAnimation.SkipTime == 0)
                            {
                                xstring = f.X.ToString();
                                ystring = f.Y.ToString();
                                return;
                            }
                            else if (f.StartAnimation.SkipTime == 0)
                            {
                                xstring = string.Format("'if(lt(t,{0}),{1},NAN)'", ee, f.X.ToString());
                                ystring = f.Y.ToString();
                                return;
                            }
                            else
                            {
                                if (MediaDuration == parentpaper.CalCuteDurationPlus)
                                {
                                    xstring = string.Format("'if(gt(t,{0}),{1},NAN)'", f.StartAnimation.SkipTime, f.X.ToString());
                                    ystring = f.Y.ToString();
                                    return;
                                }
                                xstring = string.Format("'if(between(t,{0},{1}),{2},NAN)'", f.StartAnimation.SkipTime, ee, f.X.ToString());
                                ystring = f.Y.ToString();
                                return;
                            }
                        }
                    }
                }
                // An axis that no move ever changes collapses to the plain coordinate and drops
                // its NAN window. A changed axis puts the full timed expression into the template
                // from the start of the method.
                if (ischandex)
                {
                    xstring = string.Format(xstring, xcalstring);
                }
                else
                {
                    xstring = f.X.ToString();
                }
                if (ischandey)
                {
                    ystring = string.Format(ystring, ycalstring);
                }
                else
                {
                    ystring = f.Y.ToString();
                }
            }
        }
    }
}
