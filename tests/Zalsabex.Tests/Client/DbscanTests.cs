using Zalsabex.Clustering;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class DbscanTests
    {
        [Fact]
        public void EvenlySpacedPoints_CountVisitedNeighbours()
        {
            // 5 apart with epsilon 7: the middle point has three points in reach (0, 5, 10), one of
            // them visited before it, which makes it a core point of a cluster with 10.
            var clusters = new DBSCAN(new[] { new double[] { 0 }, new double[] { 5 }, new double[] { 10 } }, 7, 3).run();

            var values = Assert.Single(clusters).Points.ConvertAll(p => p[0]);
            Assert.Contains(5.0, values);
            Assert.Contains(10.0, values);
        }
    }
}
