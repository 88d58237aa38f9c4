/*
 * Plain data holders for a zoom description: padding, zoom and scale values kept as strings, plus
 * a list of items, each with a start zoom, a start and end frame number, a step and a Mod value.
 */
using System.Collections.Generic;

namespace ValriLia.Model.Animation
{
    public class ZoomData
    {
        public string PadX { get; set; }
        public string PadY { get; set; }
        public string ZoomX { get; set; }
        public string ZoomY { get; set; }
        public string ScaleString { get; set; }
        public List<ZoomItem> ZoomItems { get; set; }
    }
    public class ZoomItem
    {
        public string StartZoom {get;set;}
        public int StartFPS { get; set; }
        public int EndFPS { get; set; }
        public double ZoomStep { get; set; }
        public int Mod { get; set; }
    }
}
