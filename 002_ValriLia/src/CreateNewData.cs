/*
 * Builds the list of drawing classes, each holding its MoldType paper sizes, from the
 * blankpaper.txt resource through Helps.GetOjectsFromJson.
 */
using System;
using System.Collections.Generic;
using GeneralInterFace;
using System.Windows;
using System.Windows.Controls;
namespace ValriLia
{
    public static class CreateNewData
    {
         /// <summary>
        /// 获得图纸类 
        /// </summary>
        /// <returns></returns> 
        public static List<MoldClass> MoldClasses() {
            List<MoldClass> mcs = new List<MoldClass>();
            
            // A new empty list is passed in as the first argument, and a new call reads the
            // resource again each time.
            return Helps.GetOjectsFromJson<List<MoldClass>>(mcs, new Uri("/ValriLia;component/blankpaper.txt", UriKind.Relative));
        }
   
        }
}
