/*
 * Plain records of hit-test results: a Hit ties one Widget to a list of HitItem entries, and each
 * entry gives a node, its quad and an X,Y point, with text forms for logging.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuameRio
{
    public class HitItem
    {
        public bool IsDisplayGeometry; // false iff item is node.HitTestVertices fake geometry (or binned versions thereof)
        public RenNode Node;
        public Vertex[] Quad;
        public float X, Y;

        public override string ToString()
        {
            // Reads Quad[0] through Quad[3], so Quad must hold at least four vertexes or this
            // throws.
            return string.Format("node[{0}]{1} x,y[{2},{3}] quad[{4},{5}|{6},{7}|{8},{9}|{10},{11}]", Node, IsDisplayGeometry ? "" : " fakegeo", X, Y, Quad[0].x, Quad[0].y, Quad[1].x, Quad[1].y, Quad[2].x, Quad[2].y, Quad[3].x, Quad[3].y);
        }
    }

    public class Hit
    {
        public Widget Widget;
        public override string ToString()
        {
            return string.Format("w[{0}] items[{1}]", Widget.Name, string.Join(", ", Items));
        }
        public List<HitItem> Items = new List<HitItem>();
    }
}
