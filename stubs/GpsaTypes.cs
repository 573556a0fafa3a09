// Stand-in for the instrument host framework: plain data types of the GPSA engine.
using System.Collections.Generic;

namespace Agilent.SA.GPSA
{
    /// <summary>
    /// One point of a list of X/Y pairs, such as a limit line.
    /// </summary>
    public class XYPair
    {
        public double X { get; set; }
        public double Y { get; set; }
        public bool Valid { get; set; }
        public int index;

        public XYPair(double x, double y)
        {
            X = x;
            Y = y;
            Valid = true;
        }

        /// <summary>Orders pairs by Y, lowest first.</summary>
        public class SortByY : IComparer<XYPair>
        {
            public int Compare(XYPair a, XYPair b)
            {
                return a.Y.CompareTo(b.Y);
            }
        }
    }
}
