/*
 * Lazily builds one static list of preset sizes and hands that same list to every caller of
 * GetprintSettedSizeList.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public class SettedSizeService
    {
        /// <summary>
        /// Null until the first request; after that it is the only instance and is not rebuilt.
        /// </summary>
        private static List<SettedSize> printSettedSizeList;

        public static List<SettedSize> GetprintSettedSizeList()
        {
            if (printSettedSizeList == null)
            {
                // Fills the list on the first call only. Callers then get the shared list itself,
                // so a change made by one caller is seen by all later ones.
                initprintsettedSizeList();
            }
            return printSettedSizeList;
        }

        private static void initprintsettedSizeList()
        {
            // Each entry holds two numbers, a label, a Visibility and a unit. The first entry (px)
            // is Collapsed, five mm entries follow, then px ones split by two Collapsed
            // dash-labelled entries. Labels repeat, so a label alone doesn't identify an entry.
            printSettedSizeList = new List<SettedSize>()
            {
				new SettedSize(100,100,"自定义",Visibility.Collapsed,"px"),
				new SettedSize(92,56,"名片",Visibility.Visible,"mm"),
				new SettedSize(297,420,"A3",Visibility.Visible,"mm"),
				new SettedSize(210,297,"A4",Visibility.Visible,"mm"),
				new SettedSize(184,260,"16开",Visibility.Visible,"mm"),
				new SettedSize(130,184,"32开",Visibility.Visible,"mm"),
				new SettedSize(500,500,"-----------------------",Visibility.Collapsed,"px"),
				new SettedSize(1920,120,"淘宝店招",Visibility.Visible,"px"),
				new SettedSize(1920,150,"淘宝店招（含菜单）",Visibility.Visible,"px"),
				new SettedSize(80,80,"淘宝店标",Visibility.Visible,"px"),
				new SettedSize(800,800,"商品主图、细节图",Visibility.Visible,"px"),
				new SettedSize(1920,550,"淘宝海报",Visibility.Visible,"px"),
				new SettedSize(1920,505,"天猫海报",Visibility.Visible,"px"),
				new SettedSize(790,2000,"天猫宝贝描述",Visibility.Visible,"px"),
				new SettedSize(750,2000,"淘宝宝贝描述",Visibility.Visible,"px"),
				new SettedSize(500,500,"-----------------------",Visibility.Collapsed,"px"),
				new SettedSize(1366,768,"笔记本桌面1",Visibility.Visible,"px"),
				new SettedSize(1360,768,"笔记本桌面2",Visibility.Visible,"px"),
				new SettedSize(1440,900,"桌面背景",Visibility.Visible,"px"),
				new SettedSize(1024,768,"桌面背景",Visibility.Visible,"px"),
				new SettedSize(1280,800,"桌面背景",Visibility.Visible,"px")

            };
        }
    }
}
