using Agilent.SA.GPSA;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    public class LimitListTests
    {
        [Fact]
        public void PointsAreAddedChangedAndSorted()
        {
            LegacyXYList list = new LegacyXYList(-100);
            list.AddElement(new XYPair(3e9, -20));
            list.AddElement(new XYPair(1e9, -100), true);
            list.AddElement(new XYPair(2e9, -40));
            list.ModifyElement(new XYPair(2.5e9, -30), 2);

            list.StableSort(false);
            Assert.Equal(1e9, list.FirstX);
            Assert.Equal(2.5e9, list[1].X);
            Assert.Equal(3e9, list.LastX);

            // A flat point holds its level up to the next point.
            list.AdjustFlatArray();
            Assert.Equal(4, list.Length);
            Assert.Equal(2.5e9, list[1].X);
            Assert.Equal(-100, list[1].Y);

            // Points still at the old default follow a new default.
            list.DefaultValue = -90;
            Assert.Equal(-90, list[0].Y);
            Assert.Equal(-30, list[2].Y);
        }
    }
}
