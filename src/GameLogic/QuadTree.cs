using System.Collections.Generic;
using Game.GameLogic.Objects;
using Game.Math;

namespace Game.GameLogic
{
    /// <summary>
    /// Sparsamere Form des OcTrees und Spatial Graphs.
    /// </summary>
    public class QuadTree
    {
        /// <summary>
        /// Nodes with an extent at or below this value never split; root 20 gives 10, 5, 2.5 and
        /// stops there.
        /// </summary>
        private static float minExtent = 2.5f;
        /// <summary>
        /// More objects than this make a node split; children holding this many or fewer together
        /// are merged.
        /// </summary>
        private static int maxAttachedObjects = 20;

        /// <summary>
        /// Enthält die Aufgabe eines Blattes dieses Quadtrees.
        /// </summary>
        public enum QuadTreeNode
        {
            None,
            UR,
            UL,
            LL,
            LR
        }

        private Vector3 _AbsoluteCenter;

        /// <summary>
        /// Ruft den zugehörigen, absoluten Mittelpunkt des Blatts ab.
        /// </summary>
        public Vector3 AbsoluteCenter
        {
            get
            {
                // A child's center is its parent's center moved by the child's own extent on X and
                // Z. A parent at the origin with extent 10 has its UR child at (5, 0, 5).
                if (NodeType.Equals(QuadTreeNode.LL))
                    return Parent.AbsoluteCenter + new Vector3(-Extent, 0, -Extent);
                else if (NodeType.Equals(QuadTreeNode.LR))
                    return Parent.AbsoluteCenter + new Vector3(Extent, 0, -Extent);
                else if (NodeType.Equals(QuadTreeNode.UL))
                    return Parent.AbsoluteCenter + new Vector3(-Extent, 0, Extent);
                else if (NodeType.Equals(QuadTreeNode.UR))
                    return Parent.AbsoluteCenter + new Vector3(Extent, 0, Extent);
                else if (NodeType.Equals(QuadTreeNode.None) && Parent == null)
                    return _AbsoluteCenter;
                else
                    return Vector3.Zero;
            }
            set
            {
                _AbsoluteCenter = value;
            }
        }

        /// <summary>
        /// Ruft den Radius dieses Blattes ab.
        /// </summary>
        public float Extent;
        /// <summary>
        /// Extent is half the side length; a node covers its center ± Extent on X and Z.
        /// </summary>
        private QuadTreeNode NodeType;
        private QuadTree Parent;
        private QuadTree UR;
        private QuadTree UL;
        private QuadTree LL;
        private QuadTree LR;
        /// <summary>
        /// Splits and merges are at least 1 time unit apart, so a node near the limit does not flip
        /// back and forth every update.
        /// </summary>
        private double TimeOfLastSplitOrMerge = 0;
        private HashSet<ICollidableObject> AttachedObjects;

        /// <summary>
        /// Initialisiert die Klasse als Wurzel.
        /// </summary>
        /// <param name="center">Der Mittelpunkt des Blattes.</param>
        /// <param name="extent">Der Radius des Blattes.</param>
        public QuadTree(Vector3 center, float extent)
        {
            AbsoluteCenter = center;
            Extent = extent;
            Parent = null;
            NodeType = QuadTreeNode.None;
            AttachedObjects = new HashSet<ICollidableObject>();
        }

        /// <summary>
        /// Initialisiert die Klasse als "Blatt".
        /// </summary>
        /// <param name="parent">Der Vorgänger des Blattes.</param>
        /// <param name="type">Die Aufgabe des Blattes.</param>
        /// <param name="extent">Der Radius des Blattes.</param>
        public QuadTree(QuadTree parent, QuadTreeNode type, float extent)
        {
            Extent = extent;
            Parent = parent;
            NodeType = type;
            AttachedObjects = new HashSet<ICollidableObject>();
        }

        /// <summary>
        /// Ruft den Anzahl der Blätter dieses Baums ab.
        /// </summary>
        public int Count
        {
            get
            {
                // The four children are always created and removed together, so checking UR tells
                // whether this is a leaf.
                if (UR == null)
                    return 1;
                // Only leaves are counted; inner nodes add up their children.
                return UR.Count + UL.Count + LL.Count + LR.Count;
            }
        }

        /// <summary>
        /// Aktualisiert die Blätter dieses Baums.
        /// </summary>
        /// <param name="time">Die aktuelle Zeit.</param>
        /// <param name="timeElapsed">Die vergangene Zeit.</param>
        public void Update(double time, double timeElapsed)
        {
            // Tested before the children are updated, so a fresh split fills its children in this
            // same pass.
            if (AttachedObjects.Count > maxAttachedObjects)
                Split(time);
            if (UR != null)
            {
                UR.Update(time, timeElapsed);
                UL.Update(time, timeElapsed);
                LL.Update(time, timeElapsed);
                LR.Update(time, timeElapsed);
                // Objects are only held in leaves, so this counts what the direct children hold
                // now; a child that has split holds none itself and keeps this node split.
                int childAttachedObjects = UR.AttachedObjects.Count + UL.AttachedObjects.Count + LL.AttachedObjects.Count + LR.AttachedObjects.Count;
                if (childAttachedObjects <= maxAttachedObjects && UR.Count + UL.Count + LL.Count + LR.Count == 4)
                    Merge(time);
                return;
            }
            // Only leaves scan enemies. Every enemy is tested against every leaf on each update.
            if (GameLogic.State.Enemys != null && GameLogic.State.Enemys.Count > 0)
            {
                foreach (Enemy i in GameLogic.State.Enemys.Values)
                {
                    Vector2 newposition = Vector3.RelativePosition(AbsoluteCenter, i.Position).GetXZ();
                    // Square test on X and Z; height is ignored. Objects on the boundary itself
                    // count as inside.
                    if (System.Math.Abs(newposition.X) > Extent || System.Math.Abs(newposition.Y) > Extent)
                        AttachedObjects.Remove(i);
                    else
                        AttachedObjects.Add(i);
                }
            }
            // Collisions are only checked within one leaf; objects in different leaves are never
            // compared.
            DetectCollisions(time, timeElapsed);
        }
        private void DetectCollisions(double time, double timeElapsed)
        {
            foreach (ICollidableObject i in AttachedObjects)
            {
                // Replaced on each pass, so collision entries do not carry over from the last
                // update.
                i.CollidingObjects = new SortedDictionary<ICollidableObject, bool>();
                foreach (ICollidableObject j in AttachedObjects)
                    if (i != j)
                        if ((i.Position + i.CurrentMovingDirection * i.CurrentMovingDistance - j.Position).Length() < 0.7f)
                            i.HandleCollision(j, time);
            }

        }
        private void Split(double time)
        {
            if (Extent <= minExtent)
                return;
            // Takes part in the 1 time-unit gap shared with Merge.
            if (time - TimeOfLastSplitOrMerge < 1)
                return;
            TimeOfLastSplitOrMerge = time;
            float newextent = Extent / 2;
            UR = new QuadTree(this, QuadTreeNode.UR, newextent);
            UL = new QuadTree(this, QuadTreeNode.UL, newextent);
            LL = new QuadTree(this, QuadTreeNode.LL, newextent);
            LR = new QuadTree(this, QuadTreeNode.LR, newextent);
            // Objects are cleared here; the new leaves pick them up in their own scan in the same
            // Update.
            AttachedObjects.Clear();
        }
        private void Merge(double time)
        {
            if (time - TimeOfLastSplitOrMerge < 1)
                return;
            TimeOfLastSplitOrMerge = time;
            // Dispose sets the children's sets to null; the references are dropped right after so
            // they are never used again.
            UR.Dispose();
            UL.Dispose();
            LL.Dispose();
            LR.Dispose();
            // This node becomes a leaf again. Its set, emptied at the split, fills up on the next
            // Update.
            UR = UL = LL = LR = null;
        }

        /// <summary>
        /// Dispose die Datei.
        /// </summary>
        public void Dispose()
        {
            // Releases only this node's set; any children are left as they are.
            AttachedObjects.Clear();
            AttachedObjects = null;
        }

        /// <summary>
        /// Entfernt ein Objekt aus den Blättern.
        /// </summary>
        /// <param name="obj">Das Objekt das entfernt werden soll.</param>
        public void RemoveAttachedObject(ICollidableObject obj)
        {
            // Only leaves hold objects, so removal goes down to every leaf.
            if (UR == null)
            {
                AttachedObjects.Remove(obj);
                return;
            }
            UR.RemoveAttachedObject(obj);
            UL.RemoveAttachedObject(obj);
            LL.RemoveAttachedObject(obj);
            LR.RemoveAttachedObject(obj);
        }
    }
}
