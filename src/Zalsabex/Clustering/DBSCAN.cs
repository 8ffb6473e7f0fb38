/*
 * Groups points into density-based clusters. run visits each point and asks _regionQuery for every
 * point within epsilon; when that neighbourhood is large enough it opens a Cluster numbered from 0
 * and grows it through _expandCluster. State is shared on each Point: visited stops repeat
 * expansion, and k records the cluster id, staying -1 while the point is unassigned. A point never
 * reached from a dense neighbourhood ends up in no cluster.
 */
using System;
using System.Linq;

namespace Zalsabex.Clustering
{
    class Point
    {
        public Point(double[] v, int idx) { this.v = v; this.idx = idx; this.k = -1; this.visited = false; }
        public double[] v { get; }
        public int idx { get; }
        public int k { get; set; }
        public bool visited { get; set; }
    }

    public class Cluster
    {
        public Cluster(int id, System.Collections.Generic.List<double[]> points) { this.id = id; this.Points = points; }

        public int id { get; }

        /// <summary>
        /// Holds the caller's own double[] arrays, not copies.
        /// </summary>
        public System.Collections.Generic.List<double[]> Points { get; }

        public override string ToString()
        {
            return (base.ToString() + ": " + this.id + ", Size: " + this.Points.Count);
        }
    }

    public class DBSCAN
    {
        Point[] _points { get; }
        int _epsilon { get; }
        int _minimum_cluster_size { get; }
        public DBSCAN(System.Collections.Generic.IEnumerable<double[]> points, int epsilon, int minimum_cluster_size)
        {
            this._points = points.Select((v, idx) => new Point(v, idx)).ToArray();
            // epsilon is squared because _distance returns squared Euclidean distance. With
            // epsilon 2, (0,0) and (1,1), at squared distance 2, are neighbours, but (0,0) and
            // (2,0), at 4, are not, since the test is strict.
            this._epsilon = epsilon * epsilon;
            this._minimum_cluster_size = minimum_cluster_size;
        }

        public System.Collections.Generic.List<Cluster> run()
        {
            var clusters = new System.Collections.Generic.List<Cluster>();
            var clusterCounter = 0;

            for (var i = 0; i < this._points.Length; i++)
            {
                var point = this._points[i];
                if (!point.visited)
                {
                    point.visited = true;
                    var pointRegion = this._regionQuery(point);
                    // The neighbourhood includes the point itself at distance 0, so
                    // minimum_cluster_size counts it; with epsilon 0 every region is empty and no
                    // cluster forms.
                    if (pointRegion.Length >= this._minimum_cluster_size)
                    {
                        Cluster cluster = new Cluster(clusterCounter++, new());
                        clusters.Add(cluster);
                        this._expandCluster(point, pointRegion, cluster);
                    }
                }
            }

            return clusters;
        }

        double _distance(double[] v1, double[] v2)
        {
            var d = (double)0;
            // Assumes v2 is at least as long as v1, so all vectors must share one dimension.
            for (int i = 0; i < v1.Length; i++)
            {
                var p = v1[i] - v2[i];
                d += p * p;
            }
            return d;
        }

        Point[] _regionQuery(Point point)
        {
            // Every point within epsilon counts, visited or not; _expandCluster skips visited
            // neighbours, so points already claimed by another cluster are not pulled in again.
            return Array.FindAll(this._points, iterpoint => this._distance(iterpoint.v, point.v) < this._epsilon);
        }

        void _expandCluster(Point point, Point[] region, Cluster k)
        {
            point.k = k.id;
            k.Points.Add(point.v);

            for (var i = 0; i < region.Length; i++)
            {
                var point2 = region[i];
                if (!point2.visited)
                {
                    point2.visited = true;
                    var point2Region = this._regionQuery(point2);
                    if (point2Region.Length >= this._minimum_cluster_size)
                    {
                        // A dense neighbour's region is appended to the array being looped over,
                        // so the loop goes on to visit those points too; duplicates do no harm
                        // because visited points are skipped.
                        var tmp = new Point[region.Length + point2Region.Length];

                        region.CopyTo(tmp, 0);
                        point2Region.CopyTo(tmp, region.Length);
                        region = tmp;
                    }

                    if (point2.k < 0)
                    {
                        point2.k = k.id;
                        k.Points.Add(point2.v);
                    }
                }
            }
        }
    }
}
