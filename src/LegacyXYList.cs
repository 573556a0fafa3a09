/*
 * Holds an ordered list of X/Y points with a default Y value and a set of points marked flat.
 * AdjustFlatArray turns each flat point into a horizontal step by inserting a helper point at the
 * next point's X. It first drops the helpers from the previous call, so it can be run again after
 * edits. StableSort orders the points by X and can reorder pairs that share an X, and ToArray and
 * AssignIndex export the current order.
 */
using System;
using System.Collections.Generic;
using Keysight.SA.MeasCore;
using Keysight.SA.Data;
using Agilent.SA.GPSA;

namespace Agilent.SA.Rlbc
{
    public class LegacyXYList
    {
        /// <summary>
        /// Shared with callers through CurrentArray; replacing it leaves the flat and inserted
        /// lists holding the old points.
        /// </summary>
        List<XYPair> m_array = null;
        public List<XYPair> CurrentArray
        {
            get { return m_array; }
            set { m_array = value; }
        }
        double defaultValue = 0.0;
        XYListComparer m_comparer = null;
        /// <summary>
        /// Points marked flat by AddElement or ModifyElement, found again with IndexOf on the pair.
        /// </summary>
        List<XYPair> m_flatArray = null;
        /// <summary>
        /// Helper points created by AdjustFlatArray, kept so the next call can remove them before
        /// inserting new ones.
        /// </summary>
        List<XYPair> m_insertArray = null;

        public LegacyXYList(double defaultValue)
        {
            m_array = new List<XYPair>();
            this.DefaultValue = defaultValue;
            m_comparer = new XYListComparer();
            m_flatArray = new List<XYPair>();
            m_insertArray = new List<XYPair>();
        }

        public int Length { get { return m_array.Count; } }

        public XYPair this[int index]
        {
            get { return m_array[index]; }
        }

        public double LastX
        {
            get { return this[m_array.Count - 1].X; }
        }

        public double FirstX
        {
            get { return this[0].X; }
        }


        public double DefaultValue
        {
            get { return defaultValue; }
            set
            {
                // Points whose Y still equals the old default take the new default, and points set
                // to any other Y keep it. Example: changing the default from 0 to -5 turns (1,0)
                // into (1,-5) but leaves (2,3).
                for (int i = 0; i < m_array.Count; i++)
                {
                    if (this[i].Y == defaultValue)
                    {
                        this[i].Y = value;
                    }
                }
                defaultValue = value;
            }
        }

        public void ToArray(out double[] x, out double[] y)
        {
            x = new double[Length];
            y = new double[Length];
            for (int i = 0; i < Length; i++)
            {
                x[i] = m_array[i].X;
                y[i] = m_array[i].Y;
            }
        }

        public void AddElement(XYPair a, bool isFlat = false)
        {
            m_array.Add(a);
            if (isFlat == true)
            {
                m_flatArray.Add(a);
            }
        }

        public void AdjustFlatArray()
        {
            int iCnt;

            // Walks backwards so that removals do not shift indexes still to be visited; this
            // strips the helpers inserted by the previous call.
            for (iCnt = m_array.Count - 1; iCnt >= 0; iCnt--)
            {
                XYPair xyPair = m_array[iCnt];
                if (m_insertArray.IndexOf(xyPair) >= 0)
                {
                    m_array.Remove(xyPair);
                    m_insertArray.Remove((xyPair));
                }
            }

            // Count is read again on each pass, so the loop covers inserted points too. An
            // inserted point is never flat, so it is skipped and the original next point follows.
            // Example: a flat (1,5) followed by (3,8) gains (3,5) between them. A flat last point
            // has no successor and gains nothing.
            for (iCnt = 0; iCnt < m_array.Count - 1; iCnt++)
            {
                XYPair xyPair = m_array[iCnt];
                if (m_flatArray.IndexOf(xyPair) >= 0)
                {
                    XYPair xyPairNext = m_array[iCnt + 1];
                    double newX = xyPairNext.X;
                    double newY = xyPair.Y;
                    XYPair insertPair = new XYPair(newX, newY);
                    m_array.Insert(iCnt + 1, insertPair);
                    m_insertArray.Add(insertPair);
                }
            }

            return;
        }

        public void ModifyElement(XYPair a, int i, bool isFlat = false)
        {
            // Indexes out of range are ignored.
            if (i >= Length || i < 0) return;

            // Values are copied into the existing pair, so the same object stays in the flat list.
            m_array[i].X = a.X;
            m_array[i].Y = a.Y;

            XYPair xyPair = m_array[i];

            if (isFlat == true)
            {
                if (m_flatArray.IndexOf(xyPair) < 0)
                {
                    m_flatArray.Add(xyPair);
                }
            }
            else
            {
                if (m_flatArray.IndexOf(xyPair) >= 0)
                {
                    m_flatArray.Remove(xyPair);
                }
            }
        }

        public void StableSort(bool bRelativeOn)
        {
            //1)sort based on x value;
            if (m_array == null)
                return;
            if (m_array.Count < 2)
                return;
            this.SortLimit(m_array,
                      0,
                      m_array.Count - 1,
                      m_comparer);

            //2)process for which its X have the same value
            if (!bRelativeOn)
                return;
            // iStart becomes the first index whose X differs from the first point's X, so i-1
            // below is always valid. If every X matches, iStart equals Count and nothing is
            // swapped.
            int iStart = m_array.Count;
            double preX = m_array[0].X;
            for (int i = 1; i < m_array.Count; i++)
            {
                if (m_array[i].X != preX)
                {
                    iStart = i;
                    break;
                }
            }

            // Single pass: where two neighbours share an X, the one whose Y lies nearer the
            // preceding point's Y is moved first. Example: after (1,0), the pair (2,10),(2,0)
            // becomes (2,0),(2,10). The field values are exchanged, not the list entries.
            for (int i = iStart; i < m_array.Count - 1; i++)
            {
                if (m_array[i].X == m_array[i + 1].X &&
                    Math.Abs(m_array[i].Y - m_array[i - 1].Y) >
                    Math.Abs(m_array[i + 1].Y - m_array[i - 1].Y))
                {
                    bool bValid = m_array[i].Valid;
                    double x = m_array[i].X;
                    double y = m_array[i].Y;

                    m_array[i].Valid = m_array[i + 1].Valid;
                    m_array[i].X = m_array[i + 1].X;
                    m_array[i].Y = m_array[i + 1].Y;

                    m_array[i + 1].Valid = bValid;
                    m_array[i + 1].X = x;
                    m_array[i + 1].Y = y;
                }
            }

        }
        public void AssignIndex()
        {
            int i = 0;
            foreach (XYPair xy in m_array)
            {
                // Stamps each pair with its current list position; call it after sorting or
                // inserting so the indexes match.
                xy.index = i++;
            }
        }

        /// <summary>
        /// Quicksort with a median-of-three pivot: SwapData orders the low, middle and high entries
        /// before partitioning. It recurses into the smaller partition and loops on the larger one,
        /// which keeps the recursion shallow.
        /// </summary>
        private void SortLimit(List<XYPair> pairs, int left, int right, IComparer<XYPair> comparer)
        {
            do
            {
                int low = left;
                int high = right;
                int middle = low + ((high - low) >> 1);
                this.SwapData(pairs, comparer, low, middle);
                this.SwapData(pairs, comparer, low, high);
                this.SwapData(pairs, comparer, middle, high);
                XYPair pivot = pairs[middle];
                while (true)
                {
                    while (comparer.Compare(pairs[low], pivot) < 0)
                    {
                        low++;
                    }
                    while (comparer.Compare(pivot, pairs[high]) < 0)
                    {
                        high--;
                    }
                    if (low > high)
                    {
                        break;
                    }
                    if (low < high)
                    {
                        XYPair temp = pairs[low];
                        pairs[low] = pairs[high];
                        pairs[high] = temp;
                    }
                    low++;
                    high--;
                    if (low > high)
                    {
                        break;
                    }
                }
                if ((high - left) <= (right - low))
                {
                    if (left < high)
                    {
                        this.SortLimit(pairs, left, high, comparer);
                    }
                    left = low;
                    continue;
                }
                if (low < right)
                {
                    this.SortLimit(pairs, low, right, comparer);
                }
                right = high;
            }
            while (left < right);
        }
        private void SwapData(List<XYPair> keys, IComparer<XYPair> comparer, int a, int b)
        {
            if (a != b)
            {
                // Swaps only when the first entry compares greater, so the two end up in comparer
                // order.
                if (comparer.Compare(keys[a], keys[b]) > 0)
                {
                    XYPair temp = keys[a];
                    keys[a] = keys[b];
                    keys[b] = temp;
                }
            }
        }

    }

    public class XYListComparer : IComparer<XYPair>
    {
        /// <summary>
        /// Compare 2 points in the list used by sort algorithm
        /// Comparison is X value if that matches Y value
        /// </summary>
        /// <param name="a">first point for comparison </param>
        /// <param name="b">second point for comparison</param>
        /// <returns>-1 if a less than b, 1 if a greater than b and 0 if equal</returns>
        public int Compare(XYPair a, XYPair b)
        {
            // Null sorts before any pair, and two nulls are equal.
            if (a == null)
            {
                return b == null ? 0 : -1;
            }
            if (b == null)
            {
                return 1;
            }
            if (a.X < b.X)
                return -1;
            else if (a.X == b.X)
            {
                // With equal X, only an identical Y gives 0. Any other Y yields -1 whichever
                // argument comes first, so Y sets no ascending order.
                if (a.Y == b.Y)
                    return 0;
                else
                    return -1;
            }

            return 1;
        }
    }

}
