using System.Collections.Generic;

namespace QuameRio
{
    /// <summary>
    /// Nodes drawn with one draw state (one DrawKey): the renderer binds the key's program,
    /// textures and uniforms once and draws every node of the batch.
    /// </summary>
    public class RenderBatch
    {
        public readonly DrawKey Key;
        public readonly List<RenNode> Nodes = new List<RenNode>();

        /// <summary>
        /// The lowest Z among the batch's nodes.
        /// </summary>
        public int MinZ { get; private set; } = int.MaxValue;

        public RenderBatch(DrawKey key)
        {
            Key = key;
        }

        public void AddNode(RenNode node)
        {
            Nodes.Add(node);
            if (node.Z < MinZ) MinZ = node.Z;
        }

        /// <summary>
        /// Orders the nodes front to back (highest Z first), so opaque nodes in front hide the ones
        /// behind before those are shaded.
        /// </summary>
        public void SortNodes()
        {
            Nodes.Sort((a, b) => b.Z - a.Z);
        }
    }
}
