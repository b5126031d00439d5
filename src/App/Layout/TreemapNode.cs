/*
 * Lays out named areas as a treemap by building binary trees over the entries of a dictionary.
 * Each leaf carries a name and an extent, and each inner node combines its two children under a
 * split kind. BuildLayout repeatedly builds a tree with the leaves in shuffled order, flips splits
 * in Optimize until the root's Extent nears width/height, and keeps the tree whose smallest scaled
 * cell is largest. Arrange then walks the chosen tree, cutting a rectangle between the children in
 * proportion to their extents and emitting one item per leaf.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
namespace App.Layout
{
    class TreemapNode
    {
        /// <summary>
        /// The two children of an inner node. Both are null on a leaf, and the recursive members
        /// read them only when name is null.
        /// </summary>
        private TreemapNode first;
        private TreemapNode second;
        private TreemapNode parent;
        /// <summary>
        /// A non-null name marks this node as a leaf. Every recursive member checks it first.
        /// </summary>
        private string name;
        /// <summary>
        /// Meaningful only on leaves. An inner node's extent is always derived from its children.
        /// </summary>
        private double extent;
        /// <summary>
        /// The default value means side-by-side children in Arrange, and any other value means
        /// stacked children.
        /// </summary>
        private StateKind split;

        public TreemapNode()
        {
        }

        public double Extent
        {
            // The result is recomputed recursively on every call, so a root read costs one visit
            // per node.
            get
            {
                if (name != null)
                {
                    return extent;
                }
                double firstExtent = first.Extent;
                double secondExtent = second.Extent;
                // Side by side, the children share a height and their extents add up. For example,
                // 2 and 1 give 3.
                if (split == default(StateKind))
                {
                    return firstExtent + secondExtent;
                }
                // A stacked split combines table constants each divided by a child's extent, so it
                // is not a plain sum.
                return ConstantTable.GetDouble(10524) / (ConstantTable.GetDouble(10532) / firstExtent + ConstantTable.GetDouble(10540) / secondExtent);
            }
        }

        private void SetExtent(double value)
        {
            extent = value;
        }

        private int CountLeaves()
        {
            if (name != null)
            {
                return ConstantTable.GetInt32(10548);
            }
            return first.CountLeaves() + second.CountLeaves();
        }

        /// <summary>
        /// Returns only inner nodes, in order: the first subtree, then this node, then the second
        /// subtree. Leaves contribute an empty list.
        /// </summary>
        private List<TreemapNode> CollectNodes()
        {
            if (name != null)
            {
                return new List<TreemapNode>();
            }
            List<TreemapNode> firstNodes = first.CollectNodes();
            List<TreemapNode> secondNodes = second.CollectNodes();
            List<TreemapNode> nodes = new List<TreemapNode>(firstNodes.Count + secondNodes.Count + ConstantTable.GetInt32(10552));
            nodes.AddRange(firstNodes);
            nodes.Add(this);
            nodes.AddRange(secondNodes);
            return nodes;
        }

        /// <summary>
        /// Sets one table value when split is default and another otherwise. Optimize calls it a
        /// second time to revert a change that did not bring the extent closer.
        /// </summary>
        private void ToggleSplit()
        {
            if (split == default(StateKind))
            {
                split = (StateKind)ConstantTable.GetInt32(10556);
                return;
            }
            split = (StateKind)ConstantTable.GetInt32(10560);
        }

        /// <summary>
        /// Scores a tree by arranging it into a rectangle built from table constants. It scales
        /// each cell's width and height by the real width and height and returns the smallest of
        /// these.
        /// </summary>
        private double MinimumSize(double width, double height, bool timed)
        {
            // Capacity is the leaf count because Arrange adds one item per leaf.
            ArrayList items = new ArrayList(CountLeaves());
            Arrange(items, new Rect(ConstantTable.GetDouble(10564), ConstantTable.GetDouble(10572), ConstantTable.GetDouble(10580), ConstantTable.GetDouble(10588)), timed);
            double smallest = ConstantTable.GetDouble(10596);
            foreach (RectItem item in items)
            {
                if (item.bounds.Width * width < smallest)
                {
                    smallest = item.bounds.Width * width;
                }
                if (item.bounds.Height * height < smallest)
                {
                    smallest = item.bounds.Height * height;
                }
            }
            return smallest;
        }

        public static TreemapNode BuildLayout(Dictionary<string, double> extents, double width, double height, bool timed)
        {
            // Too few entries produce no layout, and the caller receives null.
            if (extents.Count <= ConstantTable.GetInt32(10604))
            {
                return null;
            }
            // The target is an aspect ratio, so a 300 by 150 area aims for a root extent of 2.
            double targetExtent = width / height;
            TreemapNode best = null;
            TreemapNode current = CreateRandomTree(extents, timed);
            current.Optimize(targetExtent);
            double bestSize = ConstantTable.GetDouble(10608);
            for (int i = ConstantTable.GetInt32(10616); i < ConstantTable.GetInt32(10632); i += ConstantTable.GetInt32(10628))
            {
                // Only trees within a table tolerance of the target are scored. Among them, the
                // one with the larger minimum cell wins.
                if (Math.Abs(current.Extent - targetExtent) < ConstantTable.GetDouble(10620))
                {
                    if (best == null)
                    {
                        // On the first qualifying tree, best and current are the same object, so
                        // the comparison below cannot replace it.
                        best = current;
                        bestSize = best.MinimumSize(width, height, timed);
                    }
                    double size = current.MinimumSize(width, height, timed);
                    if (size > bestSize)
                    {
                        best = current;
                        bestSize = size;
                    }
                }
                TreemapNode candidate = CreateRandomTree(extents, timed);
                candidate.Optimize(targetExtent);
                // A fresh candidate replaces current only when it lands strictly closer to the
                // target.
                if (Math.Abs(candidate.Extent - targetExtent) < Math.Abs(current.Extent - targetExtent))
                {
                    current = candidate;
                }
            }
            // If no tree ever came within the tolerance, the closest one seen is returned instead.
            if (best != null)
            {
                return best;
            }
            return current;
        }

        private static TreemapNode CreateRandomTree(Dictionary<string, double> extents, bool timed)
        {
            if (extents.Count <= ConstantTable.GetInt32(10636))
            {
                return null;
            }
            // The keys are copied into a list so that Logger.Shuffle can set the leaf order.
            IEnumerable<string> keys = extents.Keys.ToArray();
            List<string> names = new List<string>();
            foreach (string key in keys)
            {
                names.Add(key);
            }
            List<string> shuffled = Logger.Shuffle<string>(names);
            List<TreemapNode> leaves = new List<TreemapNode>(shuffled.Count);
            foreach (string key in shuffled)
            {
                double value = extents[key];
                TreemapNode leaf = new TreemapNode();
                leaf.name = key;
                leaf.SetExtent(value);
                leaves.Add(leaf);
            }
            return BuildTree(leaves, null);
        }

        /// <summary>
        /// Builds a tree over the list in its given order, splitting it into two GetRange slices
        /// that are built recursively. Every inner node starts with the split kind from the table.
        /// </summary>
        private static TreemapNode BuildTree(List<TreemapNode> nodes, TreemapNode parent)
        {
            TreemapNode node;
            if (nodes.Count == ConstantTable.GetInt32(10640))
            {
                // At the base case, an existing leaf from the list is reused rather than copied.
                node = nodes[ConstantTable.GetInt32(10644)];
            }
            else
            {
                node = new TreemapNode();
                node.split = (StateKind)ConstantTable.GetInt32(10648);
                TreemapNode firstChild = BuildTree(nodes.GetRange(ConstantTable.GetInt32(10652), nodes.Count / ConstantTable.GetInt32(10656)), node);
                TreemapNode secondChild = BuildTree(nodes.GetRange(nodes.Count / ConstantTable.GetInt32(10660), nodes.Count - nodes.Count / ConstantTable.GetInt32(10664)), node);
                node.first = firstChild;
                node.second = secondChild;
            }
            // Parent is assigned to every returned node, and the root receives null.
            node.parent = parent;
            return node;
        }

        /// <summary>
        /// Works on this node as the root. It compares the root's Extent before and after toggling
        /// each inner node, so one toggle deep in the tree is judged by its effect on the whole.
        /// </summary>
        private void Optimize(double targetExtent)
        {
            if (name != null)
            {
                return;
            }
            bool improved = ConstantTable.GetInt32(10668) != 0;
            while (improved)
            {
                improved = ConstantTable.GetInt32(10672) != 0;
                // Each pass visits the inner nodes in a fresh order from Logger.Shuffle. Passes
                // continue while at least one toggle was kept.
                List<TreemapNode> nodes = Logger.Shuffle<TreemapNode>(CollectNodes());
                foreach (TreemapNode node in nodes)
                {
                    double before = Extent;
                    node.ToggleSplit();
                    double after = Extent;
                    if (Math.Abs(after - targetExtent) < Math.Abs(before - targetExtent))
                    {
                        improved = ConstantTable.GetInt32(10676) != 0;
                    }
                    else
                    {
                        // Undoes the toggle so that the tree returns to its state before this node
                        // was tried.
                        node.ToggleSplit();
                    }
                    // Stops as soon as a trial lands within the table tolerance of the target.
                    if (Math.Abs(after - targetExtent) < ConstantTable.GetDouble(10680))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Appends items in leaf order, first subtree before second, whatever positions the
        /// children get.
        /// </summary>
        public void Arrange(ArrayList items, Rect bounds, bool timed)
        {
            if (items == null)
            {
                return;
            }
            RectItem item;
            if (name != null)
            {
                if (timed)
                {
                    // With timed set, each leaf becomes a TimedRegion instead of a plain RectItem.
                    item = new TimedRegion(name, bounds, ConstantTable.GetInt32(10688) != 0);
                }
                else
                {
                    item = new RectItem(name, bounds);
                }
                items.Add(item);
                return;
            }
            double firstExtent = first.Extent;
            double secondExtent = second.Extent;
            Rect firstBounds = default(Rect), secondBounds = default(Rect);
            if (split == default(StateKind))
            {
                // Logger.NextBool picks which child is placed on the left.
                if (Logger.NextBool())
                {
                    // The width is shared in proportion to extent. With extents 2 and 1 and a
                    // width of 300, the first child gets 200 and the second starts at X+200 with
                    // 100.
                    firstBounds = new Rect(bounds.X, bounds.Y, bounds.Width * (firstExtent / (firstExtent + secondExtent)), bounds.Height);
                    // The second child takes the remaining width, so the two pieces exactly fill
                    // the bounds.
                    secondBounds = new Rect(bounds.X + firstBounds.Width, bounds.Y, bounds.Width - firstBounds.Width, bounds.Height);
                }
                else
                {
                    secondBounds = new Rect(bounds.X, bounds.Y, bounds.Width * (secondExtent / (firstExtent + secondExtent)), bounds.Height);
                    firstBounds = new Rect(bounds.X + secondBounds.Width, bounds.Y, bounds.Width - secondBounds.Width, bounds.Height);
                }
            }
            else if (Logger.NextBool())
            {
                // Stacked children share the width, and the height is divided using the same
                // table-constant terms as Extent. Logger.NextBool picks which child goes on top.
                firstBounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * (ConstantTable.GetDouble(10692) / firstExtent / (ConstantTable.GetDouble(10700) / firstExtent + ConstantTable.GetDouble(10708) / secondExtent)));
                secondBounds = new Rect(bounds.X, bounds.Y + firstBounds.Height, bounds.Width, bounds.Height - firstBounds.Height);
            }
            else
            {
                secondBounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * (ConstantTable.GetDouble(10716) / secondExtent / (ConstantTable.GetDouble(10724) / firstExtent + ConstantTable.GetDouble(10732) / secondExtent)));
                firstBounds = new Rect(bounds.X, bounds.Y + secondBounds.Height, bounds.Width, bounds.Height - secondBounds.Height);
            }
            first.Arrange(items, firstBounds, timed);
            second.Arrange(items, secondBounds, timed);
        }
    }
}
