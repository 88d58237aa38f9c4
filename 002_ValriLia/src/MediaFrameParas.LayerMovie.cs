/*
 * Builds ffmpeg argument text that turns a single image frame into a QuickTime clip, applying the
 * frame's start and end animations as filter-graph fragments. Each animation may add a fade or
 * wipe, which changes only alpha, and a camera zoom built from pad/scale plus zoompan; wipes
 * become geq alpha expressions. The start fragments are chained onto the scaled input label [0L],
 * which is then overlaid on a transparent nullsrc lasting until the end effect begins. When an end
 * effect exists, a first ffmpeg run renders the end segment to a temporary .mov, and a second run
 * chained with && renders the start segment and concatenates the two. QuotePathArg wraps every
 * file path before it is placed into the command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValriLia.Model.Animation;

namespace ValriLia
{
    /// <summary>
    /// 图文媒体信息类
    /// </summary>
    public partial class MediaFrameParas
    {

        /// <summary>
        /// 生成带动画的媒体，图片转视频。
        /// </summary>
        private string makelayermov(MediaFrame f, MediaPaper parentpaper,bool isfolder,bool hasalpha, string outfilename)
        {
            // Total clip length: an end animation that starts when the parent ends uses the parent
            // paper's CalCuteDurationPlus, otherwise the frame's own CalCuteDuration.
            double duration = f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? parentpaper.CalCuteDurationPlus : f.CalCuteDuration;
            // Second at which the end effect begins; for example a duration of 8 with an end
            // animation of 2 seconds gives 6, while a ParentEnd start leaves it equal to the full
            // duration.
            double endoffset = duration - (f.EndAnimation.StartCondition == StartConditionEnum.ParentEnd ? 0 : f.EndAnimation.GetPlayTimeLong());
            // Start fade chain; later prefixed with [0L] and suffixed with [0L]; so it rewrites
            // the scaled image in place.
            string filterin = "";
            // Holds a standalone color/alphaextract/alphamerge chain that carries the start wipe
            // when the image has no alpha channel of its own.
            string filtertemp = "";
            // End fade chain, later prefixed with [0L] and used as the last filters of the end
            // segment's graph.
            string filterout = "";
            // Start zoom chain (pad or scale followed by zoompan), appended to filterin after any
            // fade.
            string filterzoomin = "";
            // Start wipe as a bare geq alpha expression; it is wrapped into a filter only after
            // both animations are processed.
            string filterzoomin2 = "";
            // End zoom chain, appended to filterout.
            string filterzoomout = "";
            // End wipe alpha expression; wrapped into a filter near the end of the method.
            string filterzoomout2 = "";
            // Peak alpha value inside every wipe expression: plain 255 for opaque output, or the
            // source pixel's own alpha so a wipe scales existing transparency instead of replacing
            // it.
            string alpha = "255";
            if (hasalpha)
            {
                //alpha通道
                alpha = "alpha(X,Y)";
            }

            // Start-animation effects all use time offset 0, so their motion runs from the first
            // output frame.
            if (f.StartAnimation.HasAnimation())
            {
                //开始动画
                LayerStartAndEndAnimation tlanim = f.StartAnimation;
                if (tlanim.Fade != FadeEnum.NoFade)
                {
                    //淡入淡出
                    if (tlanim.Fade == FadeEnum.Normal)
                    {
                        // alpha=1 makes ffmpeg's fade act on the alpha plane only, so colours stay
                        // intact while opacity ramps from 0 at st=0 over PlayTime seconds.
                        filterin = "fade=t=in:st={0}:d={1}:alpha=1";
                        filterin = string.Format(filterin, 0, tlanim.PlayTime);
                    }
                    else if (tlanim.Fade == FadeEnum.Left)
                    {
                        // Left wipe: the soft band is FadeDeap percent of the width and the edge
                        // speed is width/PlayTime pixels per second. For width 1000, FadeDeap 20
                        // and PlayTime 2 this gives a 200 px band moving at 500 px/s.
                        double dZoominFrameHeight = Math.Round(f.Width * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Width / tlanim.PlayTime, 4);
                        // Slots: {0} speed, {1} band, {2} start time, {3} peak alpha. With the
                        // numbers above, at T=1 pixels with X≤500 are fully opaque, X≥700 are
                        // clipped to 0, and the band between ramps linearly, so the image is
                        // revealed left to right.
                        filterzoomin2 = "clip({3}*(1-(X-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.Right)
                    {
                        double dZoominFrameHeight = Math.Round(f.Width * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Width / tlanim.PlayTime, 4);
                        // Mirror of the Left wipe: W-X measures distance from the right edge, so
                        // the reveal travels right to left.
                        filterzoomin2 = "clip({3}*(1-(W-X-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.Top)
                    {
                        // Top wipe uses height for both band and speed; Y replaces X so the reveal
                        // moves downward.
                        double dZoominFrameHeight = Math.Round(f.Height * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Height / tlanim.PlayTime, 2);
                        filterzoomin2 = "clip({3}*(1-(Y-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.Bottom)
                    {
                        // Bottom wipe: H-Y measures distance from the bottom, so the reveal moves
                        // upward.
                        double dZoominFrameHeight = Math.Round(f.Height * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Height / tlanim.PlayTime, 4);
                        filterzoomin2 = "clip({3}*(1-(H-Y-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.LeftTop)
                    {
                        // Diagonal wipes scale band and speed by the larger side; (X+Y)/2 is
                        // constant along diagonals, so the edge sweeps from the top-left corner.
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 4);
                        filterzoomin2 = "clip({3}*(1-((X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.RightTop)
                    {
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);
                        // W-X+Y measures diagonal distance from the top-right corner.
                        filterzoomin2 = "clip({3}*(1-((W-X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.RightBottom)
                    {
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);
                        // H+W-X-Y measures diagonal distance from the bottom-right corner.
                        filterzoomin2 = "clip({3}*(1-((H+W-X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.LeftBottom)
                    {
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);
                        // H+X-Y measures diagonal distance from the bottom-left corner.
                        filterzoomin2 = "clip({3}*(1-((H+X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.CircleLeftTop)
                    {
                        // Circular wipe from the top-left corner: band and speed scale with the
                        // diagonal, so the edge reaches the far corner after PlayTime. For a
                        // 300x400 frame the diagonal is 500.
                        double dZoominFrameHeight = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) / tlanim.PlayTime, 4);
                        // sqrt(X^2+Y^2) is each pixel's distance from the top-left corner, so the
                        // revealed area is a growing quarter circle.
                        filterzoomin2 = "clip({3}*(1-((X^2+Y^2)^0.5-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.CircleCenter)
                    {
                        // Centre circle: speed is halved because the radius only has to cover half
                        // the diagonal.
                        double dZoominFrameHeight = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) / tlanim.PlayTime / 2, 4);
                        // The distance term is scaled by the aspect ratio so the iso-alpha lines
                        // follow the frame's shape rather than true circles.
                        if (f.Width > f.Height)
                        {
                            // Wide frame: dMax = W/H, and W/(2*dMax)-X/dMax equals (W/2-X)/dMax.
                            // For 1920x1080, dMax is 1.7778, so horizontal offsets from centre are
                            // divided by 1.7778.
                            double dMax = Math.Round((double)f.Width / f.Height, 4);
                            filterzoomin2 = "clip({5}*(1-(((W/{2}-X/{3})^2+(H/2-Y)^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            // Math.Max(band, 1) keeps the divisor at least 1, so a FadeDeap of 0
                            // yields a hard edge rather than a division by zero.
                            filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, Math.Max(dZoominFrameHeight, 1), dMax * 2, dMax, 0, alpha);
                        }
                        else
                        {
                            // Tall or square frame: dMax = 2H/W, and H/(2*dMax)-Y/dMax equals
                            // (H/2-Y)/dMax. For 1080x1920, dMax is 3.5556.
                            double dMax = Math.Round((double)(2 * f.Height) / f.Width, 4);
                            filterzoomin2 = "clip({5}*(1-(((W/2-X)^2+(H/{2}-Y/{3})^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, Math.Max(dZoominFrameHeight, 1), dMax * 2, dMax, 0, alpha);
                        }
                    }
                    else if (tlanim.Fade == FadeEnum.RectangleCenterH)
                    {
                        // Horizontal split from the centre: each edge moves W/2 over PlayTime, so
                        // the speed is halved. For W=1000 and PlayTime 2 that is 250 px/s.
                        double dZoominFrameHeight = Math.Round(f.Width * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Width / tlanim.PlayTime / 2, 4);
                        // Pixels left of W/2-v*T fade out leftwards, pixels right of W/2+v*T fade
                        // out rightwards, and the middle stays at peak alpha. With the numbers
                        // above, at T=1 the fully visible strip spans X=250..750.
                        filterzoomin2 = "if(lte(X,W/2-{0}*(T-{2})),clip({3}*(1-(W/2-{0}*(T-{2})-X)/{1}),0,{3})" +
                                             ",if(gte(X,W/2+{0}*(T-{2})),clip({3}*(1-(-W/2-{0}*(T-{2})+X)/{1}),0,{3})" +
                                             ",{3}))";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.RectangleCenterV)
                    {
                        // Vertical counterpart of the centre split, using height and Y.
                        double dZoominFrameHeight = Math.Round(f.Height * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Height / tlanim.PlayTime / 2, 4);
                        filterzoomin2 = "if(lte(Y,H/2-{0}*(T-{2})),clip({3}*(1-(H/2-{0}*(T-{2})-Y)/{1}),0,{3})" +
                                             ",if(gte(Y,H/2+{0}*(T-{2})),clip({3}*(1-(-H/2-{0}*(T-{2})+Y)/{1}),0,{3})" +
                                             ",{3}))";

                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.WindowH)
                    {
                        // Blinds effect on repeating 20 px columns: mod(X,20) is the position
                        // inside each column. Band is 20*FadeDeap%, and the speed of 20/PlayTime
                        // fills each column in PlayTime; PlayTime 2 gives 10 px/s.
                        double dZoominFrameHeight = Math.Round(20 * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(20 / tlanim.PlayTime, 4);
                        filterzoomin2 = "clip({3}*(1-(mod(X,20)-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.WindowV)
                    {
                        // Same blinds on 20 px rows, using mod(Y,20).
                        double dZoominFrameHeight = Math.Round(20 * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(20 / tlanim.PlayTime, 4);
                        filterzoomin2 = "clip({3}*(1-(mod(Y,20)-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomin2 = string.Format(filterzoomin2, dZoominTempHid, dZoominFrameHeight, 0, alpha);
                    }
                }
                //镜头动画
                if (Math.Round(tlanim.StartHorizontalZoom, 4) != 1)
                {
                    // pad x/y offsets that place the input (iw,ih) on the larger pad canvas
                    // (ow,oh): 0 for Left/Top, centred, or flush with the far edge.
                    string zoomHorizontalAlignment = "0";
                    string zoomVerticalAlignment = "0";
                    if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Center)
                    {
                        zoomHorizontalAlignment = "(ow-iw)*0.5";
                    }
                    else if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                    {
                        zoomHorizontalAlignment = "ow-iw";
                    }
                    if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Center)
                    {
                        zoomVerticalAlignment = "(oh-ih)*0.5";
                    }
                    else if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                    {
                        zoomVerticalAlignment = "oh-ih";
                    }
                    // zoompan crop origin: at zoom z the visible window is iw/zoom wide. Centre
                    // keeps that window centred, and Right/Bottom pin its far edge to the image
                    // edge.
                    string xzoomHorizontalAlignment = "0";
                    string xzoomVerticalAlignment = "0";
                    if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Center)
                    {
                        xzoomHorizontalAlignment = "iw*0.5-(iw/zoom*0.5)";
                    }
                    else if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                    {
                        xzoomHorizontalAlignment = "iw-iw/zoom";
                    }
                    if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Center)
                    {
                        xzoomVerticalAlignment = "ih*0.5-(ih/zoom*0.5)";
                    }
                    else if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                    {
                        xzoomVerticalAlignment = "ih-ih/zoom";
                    }
                    // fps 25 converts PlayTime into frames for per-frame zoom steps; iZoomOffset 0
                    // means only output frame 0 uses the initial zoom.
                    double initZoom = Math.Round(tlanim.StartHorizontalZoom, 4);
                    double dMaxZoom = 10;
                    int fps = 25;
                    double zoomInSpeed = 1;
                    int iZoomOffset = 0;
                    string zoom = "1";
                    double x = 0;
                    double dZoomOut = 1;
                    // Animations of at most 1 second, or anchored at the top-left, take the direct
                    // path. All others first fit the frame into 9600x9600 and zoom on that
                    // enlarged canvas.
                    if (tlanim.PlayTime <= 1 || (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Left && tlanim.ZoomVerticalAlignment == VerticalAlignment.Top))
                    {
                        if (initZoom < 1)
                        {
                            //放小
                            dMaxZoom = Math.Round(1 / initZoom, 4);
                            // Zoom-out start: the image is padded onto a canvas 1/initZoom times
                            // larger, and zoompan then climbs from 1 to dMaxZoom. For initZoom 0.5
                            // and PlayTime 2: dMaxZoom 2, step (2-1)/50 = 0.02 per frame, reaching
                            // 2 after 50 frames, when the image fills the frame.
                            zoomInSpeed = Math.Round((dMaxZoom - 1) / (tlanim.PlayTime * fps), 4);
                            // Slots: {6} iZoomOffset, {8} per-frame step, {3} upper limit; pzoom
                            // is the previous frame's zoom, so each frame adds one step.
                            zoom = zoom = "if(lte(on,{6}),1,min(pzoom+{8},{3}))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, zoomInSpeed);
                            filterzoomin = "pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}";
                            // Canvas sides are rounded to even numbers via Round(v/2)*2, for
                            // example 1001 px to 2002. The transparent pad colour keeps the border
                            // invisible, and s= returns the output to the frame size.
                            filterzoomin = string.Format(filterzoomin, Math.Round(f.Width * dMaxZoom / 2, 0) * 2, Math.Round(f.Height * dMaxZoom / 2, 0) * 2,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                        }
                        else
                        {
                            //放大
                            dMaxZoom = initZoom;
                            // Zoom-in start: the image is scaled up by initZoom, and zoom
                            // decreases from dMaxZoom to 1. For initZoom 1.5 and PlayTime 2 the
                            // step is 0.5/50 = 0.01 per frame.
                            zoomInSpeed = Math.Round((dMaxZoom - 1) / (tlanim.PlayTime * fps), 4);
                            zoom = "if(lte(on,{6}),{3},max(pzoom-{2},1))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                zoomInSpeed, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut);
                            // The scale step enlarges the source first, so zoompan's 1..dMaxZoom
                            // range works on a frame already initZoom times larger.
                            filterzoomin = "scale={0}:{1},zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}";
                            filterzoomin = string.Format(filterzoomin, f.Width * dMaxZoom, f.Height * dMaxZoom,
                     x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                        }
                    }
                    else
                    {
                        if (initZoom < 1)
                        {
                            //放小
                            Size size = new Size(f.Width, f.Height);
                            // The frame is fitted inside 9600x9600, then truncated to whole
                            // pixels.
                            size = Helps.FitTosize(size, new Size(9600, 9600));
                            size = new Size((int)size.Width, (int)size.Height);
                            Size sMax = Helps.DeepClone(size);
                            // dMaxZoom is the enlargement ratio of the fitted canvas, capped at
                            // 10. For a 200x100 frame fitted to 9600x4800 the ratio is 48, so it
                            // becomes 10 and sMax becomes 960x480.
                            dMaxZoom = Math.Round(size.Width / f.Width, 4);
                            bool isMoreToMaxzoom = false;
                            if (dMaxZoom > 10)
                            {
                                sMax = new Size((int)(size.Width / 10), (int)(size.Height / 10));
                                isMoreToMaxzoom = true;
                                dMaxZoom = 10;
                            }

                            // Starting zoom = dMaxZoom*initZoom. With dMaxZoom 10 and initZoom 0.5
                            // it starts at 5 and rises to 10 by (10-5)/(PlayTime*25) per frame.
                            double dMaxZoomInit = Math.Round(dMaxZoom * initZoom, 4);
                            size = new Size((int)size.Width, (int)size.Height);
                            zoomInSpeed = (dMaxZoom - dMaxZoomInit) / (tlanim.PlayTime * fps);
                            // Frame 0 takes the starting zoom {9}; later frames add the step until
                            // capped at {3}.
                            zoom = "if(lte(on,{6}),{9},min(pzoom+{8},{3}))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, zoomInSpeed, dMaxZoomInit);
                            // The pad canvas is the fitted size, with the image placed according
                            // to the alignment offsets.
                            filterzoomin = "pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}";
                            filterzoomin = string.Format(filterzoomin, size.Width, size.Height,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                            if (isMoreToMaxzoom)
                            {
                                // When the ratio was capped, a scale to sMax is prefixed so the
                                // pad and zoom work from a tenth of the fitted size.
                                filterzoomin = string.Format("scale={0}:{1},{2}", sMax.Width, sMax.Height, filterzoomin);
                            }
                        }
                        else
                        {
                            //放大
                            Size size = new Size(f.Width, f.Height);
                            size = Helps.FitTosize(size, new Size(9600, 9600));
                            size = new Size((int)size.Width, (int)size.Height);
                            Size sMax = Helps.DeepClone(size);
                            // Zoom-in: dMaxZoom = fit ratio * initZoom. A 1920x1080 frame fits to
                            // 9600x5400 (ratio 5), so initZoom 1.5 gives 7.5.
                            dMaxZoom = Math.Round(size.Width / f.Width * initZoom, 4);
                            bool isMoreToMaxzoom = false;
                            if (dMaxZoom > 10)
                            {
                                // Capped case: the pre-scale target is a tenth of the fitted size
                                // times initZoom.
                                sMax = new Size((int)(size.Width / 10 * initZoom), (int)(size.Height / 10 * initZoom));
                                isMoreToMaxzoom = true;
                                dMaxZoom = 10;
                            }

                            // Final zoom = dMaxZoom/initZoom. 7.5/1.5 = 5, so the zoom falls from
                            // 7.5 to 5.
                            double dMaxZoomInit = Math.Round(dMaxZoom / initZoom, 4);
                            // Pad sides are raised to even values.
                            if (size.Width % 2 == 1)
                            {
                                size.Width += 1;
                            }
                            if (size.Height % 2 == 1)
                            {
                                size.Height += 1;
                            }
                            // Per-frame decrease spread over PlayTime*25 frames.
                            zoomInSpeed = (dMaxZoom - dMaxZoomInit) / (tlanim.PlayTime * fps);
                            dZoomOut = Math.Round(((dMaxZoom - dMaxZoomInit) - (x * tlanim.PlayTime)) * 2 / (tlanim.PlayTime * tlanim.PlayTime), 4);
                            // Frame 0 uses {3} (dMaxZoom). Each later frame subtracts {2} from the
                            // larger of the current and previous zoom, and never goes below {7}
                            // (dMaxZoomInit).
                            zoom = "if(lte(on,{6}),{3},max(max(zoom,pzoom)-{2},{7}))";
                            zoom = string.Format(zoom, 0, 0,
                                zoomInSpeed, dMaxZoom, f.Width, f.Height, iZoomOffset, dMaxZoomInit);
                            // The pad uses the even-adjusted fitted size; the zoompan output is
                            // the original frame size.
                            filterzoomin = "pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}";
                            filterzoomin = string.Format(filterzoomin, size.Width, size.Height,
                                x, 0, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                            if (isMoreToMaxzoom)
                            {
                                filterzoomin = string.Format("scale={0}:{1},{2}", sMax.Width, sMax.Height, filterzoomin);
                            }
                        }
                    }
                }
            }
            // End-animation effects use endoffset as their time origin, so their motion waits
            // until the end segment starts.
            if (f.EndAnimation.HasAnimation())
            {
                //结束动画
                LayerStartAndEndAnimation tlanim = f.EndAnimation;
                if (tlanim.Fade != FadeEnum.NoFade)
                {
                    //淡入淡出
                    if (tlanim.Fade == FadeEnum.Normal)
                    {
                        // Alpha-only fade out beginning at endoffset and lasting PlayTime.
                        filterout = "fade=t=out:st={0}:d={1}:alpha=1";
                        filterout = string.Format(filterout, endoffset, tlanim.PlayTime);
                    }
                    else if (tlanim.Fade == FadeEnum.Left)
                    {
                        // End wipes drop the 1- of the start expressions, so alpha shrinks as the
                        // edge advances. For any T before endoffset, (T-offset) is negative and
                        // the clip holds peak alpha. Left: the zero edge moves right, hiding the
                        // image from the left.
                        double dZoominFrameHeight = Math.Round(f.Width * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(f.Width / tlanim.PlayTime, 2);

                        filterzoomout2 = "clip({3}*(X-(T-{2})*{0})/{1},0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.Right)
                    {
                        // W-X: the image is hidden starting from the right edge.
                        double dZoominFrameHeight = Math.Round(f.Width * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(f.Width / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*((W-X-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.Top)
                    {
                        // Y measures distance from the top: the image is hidden from top to
                        // bottom.
                        double dZoominFrameHeight = Math.Round(f.Height * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(f.Height / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*((Y-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.Bottom)
                    {
                        // H-Y: the image is hidden from the bottom upward.
                        double dZoominFrameHeight = Math.Round(f.Height * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(f.Height / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*((H-Y-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.LeftTop)
                    {
                        // Diagonal hide from the top-left corner, scaled by the larger side; end
                        // wipes round to 2 decimals.
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);

                        filterzoomout2 = "clip({3}*(((X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.RightTop)
                    {
                        // Diagonal hide from the top-right corner.
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*(((W-X+Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.RightBottom)
                    {
                        // Diagonal hide from the bottom-right corner.
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*(((H+W-X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.LeftBottom)
                    {
                        // Diagonal hide from the bottom-left corner.
                        double dZoominFrameHeight = Math.Round(Math.Max(f.Height, f.Width) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Max(f.Height, f.Width) / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*(((H+X-Y)/2-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.CircleLeftTop)
                    {
                        // Circular hide growing out of the top-left corner at diagonal/PlayTime.
                        double dZoominFrameHeight = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*(((X^2+Y^2)^0.5-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.CircleCenter)
                    {

                        // Centre ellipse hide at half the diagonal speed: pixels near the centre
                        // reach zero first, and the same aspect scaling as the start case shapes
                        // the curve.
                        double dZoominFrameHeight = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) * tlanim.FadeDeap / 100d, 2);
                        double dZoominTempHid = Math.Round(Math.Sqrt((f.Height * f.Height) + (f.Width * f.Width)) / tlanim.PlayTime / 2, 2);
                        if (f.Width > f.Height)
                        {
                            // Wide frame: horizontal offsets divided by dMax = W/H.
                            double dMax = Math.Round((double)f.Width / f.Height, 4);
                            filterzoomout2 = "clip({5}*((((W/{2}-X/{3})^2+(H/2-Y)^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, Math.Max(dZoominFrameHeight, 1), dMax * 2, dMax, endoffset, alpha);
                        }
                        else
                        {
                            // Tall or square frame: vertical offsets divided by dMax = 2H/W; the
                            // band is again kept at least 1.
                            double dMax = Math.Round((double)(2 * f.Height) / f.Width, 4);
                            filterzoomout2 = "clip({5}*((((W/2-X)^2+(H/{2}-Y/{3})^2)^0.5-(T-{4})*{0})/{1}),0,{5})";
                            filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, Math.Max(dZoominFrameHeight, 1), dMax * 2, dMax, endoffset, alpha);
                        }
                    }
                    else if (tlanim.Fade == FadeEnum.RectangleCenterH)
                    {

                        // Closing from both sides: speed is W/2 per PlayTime.
                        double dZoominFrameHeight = Math.Round(f.Width * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Width / tlanim.PlayTime / 2, 4);
                        // Pixels within v*(T-offset) of either side are zero, and the rest ramp up
                        // towards the centre. For W=1000 and PlayTime 2, one second in, only
                        // X=250..750 can remain visible.
                        filterzoomout2 = "if(lte(X,{0}*(T-{2})),0" +
                                             ",if(gte(X,W-{0}*(T-{2})),0" +
                                             ",if(lte(X,W/2),clip({3}*(X-{0}*(T-{2}))/{1},0,{3})" +
                                             ",clip({3}*(W-X-{0}*(T-{2}))/{1},0,{3}))))";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.RectangleCenterV)
                    {

                        // Vertical counterpart closing from top and bottom.
                        double dZoominFrameHeight = Math.Round(f.Height * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(f.Height / tlanim.PlayTime / 2, 4);
                        filterzoomout2 = "if(lte(Y,{0}*(T-{2})),0" +
                                             ",if(gte(Y,H-{0}*(T-{2})),0" +
                                             ",if(lte(Y,H/2),clip({3}*(Y-{0}*(T-{2}))/{1},0,{3})" +
                                             ",clip({3}*(H-Y-{0}*(T-{2}))/{1},0,{3}))))";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);
                    }
                    else if (tlanim.Fade == FadeEnum.WindowH)
                    {
                        // Blinds hide on 20 px columns, each cleared at 20/PlayTime px/s from its
                        // left side.
                        double dZoominFrameHeight = Math.Round(20 * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(20 / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*((mod(X,20)-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);

                    }
                    else if (tlanim.Fade == FadeEnum.WindowV)
                    {
                        // Blinds hide on 20 px rows.
                        double dZoominFrameHeight = Math.Round(20 * tlanim.FadeDeap / 100d, 4);
                        double dZoominTempHid = Math.Round(20 / tlanim.PlayTime, 2);
                        filterzoomout2 = "clip({3}*((mod(Y,20)-(T-{2})*{0})/{1}),0,{3})";
                        filterzoomout2 = string.Format(filterzoomout2, dZoominTempHid, dZoominFrameHeight, endoffset, alpha);

                    }
                }
                //镜头动画
                if (Math.Round(tlanim.StartHorizontalZoom, 4) != 1)
                {
                    // Same pad placement offsets as the start zoom.
                    string zoomHorizontalAlignment = "0";
                    string zoomVerticalAlignment = "0";
                    if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Center)
                    {
                        zoomHorizontalAlignment = "(ow-iw)*0.5";
                    }
                    else if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                    {
                        zoomHorizontalAlignment = "ow-iw";
                    }
                    if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Center)
                    {
                        zoomVerticalAlignment = "(oh-ih)*0.5";
                    }
                    else if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                    {
                        zoomVerticalAlignment = "oh-ih";
                    }
                    // Same crop-origin expressions as the start zoom.
                    string xzoomHorizontalAlignment = "0";
                    string xzoomVerticalAlignment = "0";
                    if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Center)
                    {
                        xzoomHorizontalAlignment = "iw*0.5-(iw/zoom*0.5)";
                    }
                    else if (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                    {
                        xzoomHorizontalAlignment = "iw-iw/zoom";
                    }
                    if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Center)
                    {
                        xzoomVerticalAlignment = "ih*0.5-(ih/zoom*0.5)";
                    }
                    else if (tlanim.ZoomVerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                    {
                        xzoomVerticalAlignment = "ih-ih/zoom";
                    }
                    // Same zoom parameters as the start; only the direction of each zoom is
                    // reversed.
                    double initZoom = Math.Round(tlanim.StartHorizontalZoom, 4);
                    double dMaxZoom = 10;
                    int fps = 25;
                    double zoomInSpeed = 1;
                    int iZoomOffset = 0;
                    string zoom = "1";
                    double x = 0;
                    double dZoomOut = 1;
                    // Same split between the direct path and the enlarged 9600 canvas path.
                    if (tlanim.PlayTime <= 1 || (tlanim.ZoomHorizontalAlignment == System.Windows.HorizontalAlignment.Left && tlanim.ZoomVerticalAlignment == VerticalAlignment.Top))
                    {
                        if (initZoom < 1)
                        {
                            //放小
                            dMaxZoom = Math.Round(1 / initZoom, 4);
                            // Zoom-out end: the canvas is padded to 1/initZoom, and zoom falls
                            // from dMaxZoom to 1, so the image shrinks to initZoom of the frame.
                            // initZoom 0.5 over 2 s steps down by 0.02 per frame.
                            zoomInSpeed = Math.Round((dMaxZoom - 1) / (tlanim.PlayTime * fps), 4);
                            // Frame 0 holds {3}; each later frame subtracts {8}, floored at 1.
                            zoom = zoom = "if(lte(on,{6}),{3},max(pzoom-{8},1))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, zoomInSpeed);
                            // Appended to the end zoom chain, which is still empty at this point.
                            filterzoomout += string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}",
                                Math.Round(f.Width * dMaxZoom / 2, 0) * 2, Math.Round(f.Height * dMaxZoom / 2, 0) * 2,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                        }
                        else
                        {
                            //放大
                            dMaxZoom = initZoom;
                            // Zoom-in end: the source is scaled up by initZoom and zoom climbs
                            // from 1 to dMaxZoom.
                            zoomInSpeed = Math.Round((dMaxZoom - 1) / (tlanim.PlayTime * fps), 4);
                            // Frame 0 is at 1; the step {2} is added per frame until capped at
                            // {3}.
                            zoom = "if(lte(on,{6}),1,min(pzoom+{2},{3}))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                zoomInSpeed, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut);
                            filterzoomout += string.Format("scale={0}:{1},zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}",
                                f.Width * dMaxZoom, f.Height * dMaxZoom,
                     x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                        }
                    }
                    else
                    {
                        // Enlarged-canvas zoom-out end: starts at dMaxZoom and falls to
                        // dMaxZoom*initZoom.
                        if (initZoom < 1)
                        {
                            //放小
                            Size size = new Size(f.Width, f.Height);
                            // Fit into 9600x9600 and truncate, as in the start case.
                            size = Helps.FitTosize(size, new Size(9600, 9600));
                            size = new Size((int)size.Width, (int)size.Height);
                            Size sMax = Helps.DeepClone(size);
                            // The ratio is capped at 10, with a pre-scale to sMax when the cap
                            // applies.
                            dMaxZoom = Math.Round(size.Width / f.Width, 4);
                            bool isMoreToMaxzoom = false;
                            if (dMaxZoom > 10)
                            {
                                sMax = new Size((int)(size.Width / 10), (int)(size.Height / 10));
                                isMoreToMaxzoom = true;
                                dMaxZoom = 10;
                            }

                            // Lowest zoom reached; with a cap of 10 and initZoom 0.5 this is 5.
                            double dMaxZoomInit = Math.Round(dMaxZoom * initZoom, 4);
                            size = new Size((int)size.Width, (int)size.Height);
                            zoomInSpeed = (dMaxZoom - dMaxZoomInit) / (tlanim.PlayTime * fps);
                            // Frame 0 takes {3}; later frames step down from max(zoom,pzoom) by
                            // {2}, never below {7}.
                            zoom = "if(lte(on,{6}),{3},max(max(zoom,pzoom)-{2},{7}))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                zoomInSpeed, dMaxZoom, f.Width, f.Height, iZoomOffset, dMaxZoomInit);
                            // Pad to the fitted size, then zoom back to the frame size.
                            filterzoomout += string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}",
                                size.Width, size.Height,
                                x, 0, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                            if (isMoreToMaxzoom)
                            {
                                // Prefixed pre-scale when the ratio was capped.
                                filterzoomout = string.Format("scale={0}:{1},{2}", sMax.Width, sMax.Height, filterzoomout);
                            }
                        }
                        else
                        {
                            //放大
                            Size size = new Size(f.Width, f.Height);
                            // Enlarged-canvas zoom-in end: starts at dMaxZoom/initZoom and climbs
                            // to dMaxZoom.
                            size = Helps.FitTosize(size, new Size(9600, 9600));
                            size = new Size((int)size.Width, (int)size.Height);
                            Size sMax = Helps.DeepClone(size);
                            // Ratio times initZoom; 5*1.5 gives 7.5, capped at 10.
                            dMaxZoom = Math.Round(size.Width / f.Width * initZoom, 4);
                            bool isMoreToMaxzoom = false;
                            if (dMaxZoom > 10)
                            {
                                sMax = new Size((int)(size.Width / 10 * initZoom), (int)(size.Height / 10 * initZoom));
                                isMoreToMaxzoom = true;
                                dMaxZoom = 10;
                            }

                            // Starting zoom; 7.5/1.5 = 5.
                            double dMaxZoomInit = Math.Round(dMaxZoom / initZoom, 4);
                            // Pad sides are made even.
                            if (size.Width % 2 == 1)
                            {
                                size.Width += 1;
                            }
                            if (size.Height % 2 == 1)
                            {
                                size.Height += 1;
                            }
                            // Per-frame increase over PlayTime*25 frames.
                            zoomInSpeed = (dMaxZoom - dMaxZoomInit) / (tlanim.PlayTime * fps);
                            dZoomOut = Math.Round(((dMaxZoom - dMaxZoomInit) - (x * tlanim.PlayTime)) * 2 / (tlanim.PlayTime * tlanim.PlayTime), 4);
                            // Frame 0 takes {9} (dMaxZoomInit); later frames add {8} until capped
                            // at {3}.
                            zoom = "if(lte(on,{6}),{9},min(pzoom+{8},{3}))";
                            zoom = string.Format(zoom, f.Width * dMaxZoom, f.Height * dMaxZoom,
                                x, dMaxZoom, f.Width, f.Height, iZoomOffset, fps, zoomInSpeed, dMaxZoomInit);
                            // Pad to the even fitted size, with zoompan output at frame size.
                            filterzoomout += string.Format("pad=w={0}:h={1}:color=0x00000000:x='{9}':y='{10}',zoompan=z='{11}':d=1:x='{12}':y='{13}':s={4}x{5}",
                                size.Width, size.Height,
                                x, 0, f.Width, f.Height, iZoomOffset, fps, dZoomOut, zoomHorizontalAlignment, zoomVerticalAlignment, zoom, xzoomHorizontalAlignment, xzoomVerticalAlignment);
                            if (isMoreToMaxzoom)
                            {
                                // Prefixed pre-scale when the ratio was capped.
                                filterzoomout = string.Format("scale={0}:{1},{2}", sMax.Width, sMax.Height, filterzoomout);
                            }
                        }
                    }
                }
            }



            // The start zoom is chained after any fade, so both act on [0L] in sequence.
            if (filterzoomin != "")
            {
                if (filterin != "")
                {
                    filterin += "," + filterzoomin;
                }
                else
                {
                    filterin = filterzoomin;
                }
            }
            // The start wipe is applied in one of two ways depending on whether the image has its
            // own alpha.
            if (filterzoomin2 != "")
            {
                // Without alpha: a black bgra source of the full duration has its alpha plane
                // extracted, rewritten by the wipe expression through geq, and merged into [0L] as
                // its alpha. {3} is 0, so the labels read 0black and 0L.
                if (!hasalpha)
                {
                    //如果没有有alpha通道，就生成一个alpha通道
                    filtertemp = String.Format("color=black:s={0}x{1}:d={2},format=bgra[{3}black];[{3}black]alphaextract,geq='{4}'[{3}black];[{3}L][{3}black]alphamerge[{3}L];", f.Width, f.Height, duration, 0, filterzoomin2);
                }
                else
                {
                    // With alpha: geq copies r, g and b unchanged and evaluates the wipe as the
                    // alpha value, directly on [0L].
                    var tempfilter = string.Format("geq='r=r(X,Y):g=g(X,Y):b=b(X,Y):a={0}'", filterzoomin2);
                    if (filterin != "")
                    {
                        filterin += "," + tempfilter;
                    }
                    else
                    {
                        filterin = tempfilter;
                    }
                    // Cleared because the wipe now lives inside filterin.
                    filterzoomin2 = "";
                }
            }

            //合成背景层
            string fbgs = string.Format("[0]scale={0}:{1}[0L];", f.Width, f.Height);

            // The end zoom is chained after any end fade.
            if (filterzoomout != "")
            {
                if (filterout != "")
                {
                    filterout += "," + filterzoomout;
                }
                else
                {
                    filterout = filterzoomout;
                }
            }
            // The end wipe is applied in one of two ways depending on whether the image has its
            // own alpha.
            if (filterzoomout2 != "")
            {
                if (!hasalpha)
                {
                    // Without alpha: a separate black source lasting the end animation's PlayTime
                    // carries the wipe mask into [0L] via alphamerge; this whole text is later
                    // placed into the end segment's graph.
                    filterzoomout2 = String.Format("color=black:s={0}x{1}:d={2},format=bgra[0b];[0b]alphaextract,geq='{3}'[0b];[0L][0b]alphamerge[0L];", f.Width, f.Height, f.EndAnimation.PlayTime, filterzoomout2);
                }
                else
                {
                    // With alpha: the wipe becomes a geq alpha step inside the end chain.
                    var tempfilter = string.Format("geq='r=r(X,Y):g=g(X,Y):b=b(X,Y):a={0}'", filterzoomout2);
                    if (filterout != "")
                    {
                        filterout += "," + tempfilter;
                    }
                    else
                    {
                        filterout = tempfilter;
                    }
                    // Cleared so the later check depends only on filterout for this case.
                    filterzoomout2 = "";
                }

            }

            // Labels the start chain [0L]...[0L]; so it transforms the scaled image between fbgs
            // and the overlay.
            if (filterin != "")
            {
                filterin = "[0L]" + filterin + "[0L];";
            }

            if (filterout != "")
            {
                // The end chain gets only an input label; its unlabelled output becomes the
                // graph's output.
                filterout = "[0L]" + filterout;
            }
            //将2段滤镜组成完整的一段滤镜
            List<string> arr = new List<string>();
            string filter = "";

            // Any end effect switches to two ffmpeg runs: the end segment goes to a temporary
            // file, then the start segment is concatenated with it.
            if (filterout != "" || filterzoomout2 != "")
            {
                // A new GUID gives each call its own temporary .mov under the mett location from
                // LoadUtils.MakeFilePath.
                string file_m = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + ".mov");
                // nullsrc gives a W×H canvas lasting endoffset seconds; fbgs scales input [0] to
                // the frame size as [0L]; the start chain and mask run; [0L] is overlaid on the
                // canvas; and the result is concatenated with input [1], the end segment.
                filter = string.Format("nullsrc=s={0}x{1}:duration={2}[nullbg];{3}{4}{5}[nullbg][0L]overlay[nullbg];[nullbg][1]concat", f.Width, f.Height, endoffset, fbgs, filterin, filtertemp);
                // First run: the image is looped for the end animation's PlayTime, and fbgs plus
                // the end chain are written to the temporary file {8}. Second run: the image is
                // looped for the start's PlayTime, the temporary file is added as input [1], and
                // both are written to outfilename. qtrle (QuickTime Animation) can store an alpha
                // channel.
                arr.Add(string.Format(" -loop 1 -t {0} -i {1} -filter_complex \"{2}{3}{4}\"  -vcodec qtrle {8} " +
                    "&&ffmpeg.exe " +
                    " -loop 1 -t {5} -i {1} -i {8} -filter_complex \"{6}\"   -vcodec qtrle {7} ", f.EndAnimation.PlayTime, QuotePathArg(f.FilePath),
                    fbgs, filterout, filterzoomout2, f.StartAnimation.PlayTime, filter, QuotePathArg(outfilename), QuotePathArg(file_m)));
                
                
            }
            else
            {
                // Without end effects, the same start graph is built with no concat, ending at the
                // overlay.
                filter = string.Format("nullsrc=s={0}x{1}:duration={2}[nullbg];{3}{4}{5}[nullbg][0L]overlay", f.Width, f.Height, endoffset, fbgs, filterin, filtertemp);

                // Single run: the image is looped for the start's PlayTime and written straight to
                // outfilename.
                arr.Add(string.Format(" -loop 1 -t {0} -i {1}  -filter_complex \"{2}\" -vcodec qtrle  {3} ", f.StartAnimation.PlayTime, QuotePathArg(f.FilePath), filter, QuotePathArg(outfilename)));
            }

            // Exactly one entry was added to arr, so index 0 is the full argument text.
            return arr[0];
        }

        /// <summary>
        /// 将文件路径包裹为命令行中的单个参数（路径中不允许出现双引号）。
        /// </summary>
        private static string QuotePathArg(string path)
        {
            // Wraps the path in double quotes after removing any embedded quotes, so it stays one
            // argument; a null path yields an empty quoted pair.
            return "\"" + (path ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }
    }
}
