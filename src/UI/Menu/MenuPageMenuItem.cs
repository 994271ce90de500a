/*
 * Data for one menu entry: an ID, a title, an icon and a target Type.
 */
using System;

namespace DrabeTor.UI.Menu
{
    public class MenuPageMenuItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
