/*
 * A menu node that nests child nodes to form a tree; ToString returns Data, so list controls
 * display Data.
 */
using System.Collections.Generic;

namespace ValriLia
{
    //菜单项
    public class MenuClass
    {
        public string Title { get; set; }
        public string ToolTip { get; set; }
        public List<MenuClass> Children { get; set; }
        public string Description { get; set; }
        public string Data { get; set; }
        public override string ToString()
        {
            return Data;
        }
    }
}
