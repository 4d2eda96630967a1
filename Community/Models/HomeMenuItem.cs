/*
 * Describes one menu entry; the constructor sets TargetType to Views.DashBoard, so an entry opens
 * that page unless TargetType is reassigned.
 */
using System;

namespace Community.Models
{
    public class HomeMenuItem
    {
        public HomeMenuItem()
        {
            TargetType = typeof(Views.DashBoard);
        }
        public object[] args { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
        public Type TargetType { get; set; }
    }
}
