/*
 * Builds a binary slicing tree that packs pictures of given aspect ratios into one rectangle close
 * to a target width-to-height ratio. Leaves carry a key and that key's ratio. Inner nodes join two
 * subtrees either side by side or stacked, and Ratio folds these choices up to the root. Build
 * repeatedly makes a shuffled balanced tree and lets Optimize flip inner node orientations by hill
 * climbing. Among trees within 0.01 of the target, it keeps the one whose smallest tile side is
 * largest. Arrange then walks the chosen tree and adds one PlacedRect per leaf inside the bounds
 * it is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using BitMiracle.LibJpeg;
using Collage;
namespace Collage {
  class AreaLayout {
    private AreaLayout Left;
    private AreaLayout Right;
    private AreaLayout Parent;
    /// <summary>
    /// A non-null Key marks a leaf, and the recursive methods tell leaves from inner nodes by this
    /// test alone, so an inner node must keep it null and have both Left and Right set.
    /// </summary>
    private string Key;
    /// <summary>
    /// Width divided by height of the leaf's picture; it is read only when Key is set.
    /// </summary>
    private double LeafRatio;
    /// <summary>
    /// On an inner node, Off places the children side by side and On stacks them; BuildTree starts
    /// every inner node at Off.
    /// </summary>
    private ToggleState Orientation;
    public AreaLayout() {
      return;
    }

    private void SetLeafRatio(double ratio) {
      LeafRatio = ratio;
      return;
    }

    /// <summary>
    /// GetSmallestSide uses this count only as the starting capacity of its list.
    /// </summary>
    private int CountLeaves() {
      if (Key == null) {
        int leftCount = Left.CountLeaves();
        int rightCount = Right.CountLeaves();
        int total = leftCount + rightCount;
        return (total);
      }
      else
        return (1);
    }

    /// <summary>
    /// Collects inner nodes in order (left subtree, this node, right subtree); a leaf yields an
    /// empty list.
    /// </summary>
    private List<AreaLayout> GetInnerNodes() {
      if (Key == null) {
        List<AreaLayout> leftNodes = Left.GetInnerNodes();
        List<AreaLayout> rightNodes = Right.GetInnerNodes();
        List<AreaLayout> nodes = new List<AreaLayout>(leftNodes.Count + rightNodes.Count + 1);
        nodes.AddRange(leftNodes);
        nodes.Add(this);
        nodes.AddRange(rightNodes);
        return (nodes);
      }
      else
        return (new List<AreaLayout>());
    }

    private void Toggle() {
      if (Orientation == ToggleState.Off) {
        Orientation = ToggleState.On;
      }
      else
        Orientation = ToggleState.Off;
      return;
    }

    /// <summary>
    /// Lays the tree out in the unit square, scales each tile by the real width and height, and
    /// returns the shortest tile side in those units. The random swaps inside Arrange move tiles
    /// but do not change their sizes, so the result depends only on the tree.
    /// </summary>
    private double GetSmallestSide(double width, double height) {
      ArrayList rects = new ArrayList(CountLeaves());
      Arrange(rects, new Rect(0.0, 0.0, 1.0, 1.0));
      double smallest = 99999999.0;
      foreach (PlacedRect placed in rects) {
        if (placed.Bounds.Width * width < smallest) {
          smallest = placed.Bounds.Width * width;
        }
        if (placed.Bounds.Height * height < smallest) {
          smallest = placed.Bounds.Height * height;
        }
      }
      return (smallest);
    }

    /// <summary>
    /// Returns null for an empty dictionary. A 300×200 page gives a target of 1.5, and a tree
    /// counts as fitting when its Ratio lies within 0.01 of that.
    /// </summary>
    public static AreaLayout Build(Dictionary<string, double> ratios, double width, double height) {
      if (ratios.Count > 0) {
        double target = width / height;
        AreaLayout best = null;
        AreaLayout current = AreaLayout.CreateRandom(ratios);
        current.Optimize(target);
        double bestSide = 0.0;
        // Each of the 500 rounds first scores current, then draws a fresh optimized candidate that
        // may replace it.
        for (int i = 0; i < 500; i = i + 1) {
          if (Math.Abs(current.Ratio - target) < 0.01) {
            // The first fitting tree seeds best, so a later tree must have a strictly larger
            // smallest side to replace it.
            if (best == null) {
              best = current;
              bestSide = best.GetSmallestSide(width, height);
            }
            double side = current.GetSmallestSide(width, height);
            if (side > bestSide) {
              best = current;
              bestSide = side;
            }
          }
          AreaLayout candidate = AreaLayout.CreateRandom(ratios);
          candidate.Optimize(target);
          // A candidate replaces current when it fits or is closer to the target, so without a fit
          // current is the closest tree seen so far.
          if (Math.Abs(candidate.Ratio - target) < 0.01 || Math.Abs(candidate.Ratio - target) < Math.Abs(current.Ratio - target)) {
            current = candidate;
          }
        }
        // If no tree ever fitted, the closest tree found is returned instead.
        if (best != null) {
          return (best);
        }
        else
          return (current);
      }
      else
        return (null);
    }

    /// <summary>
    /// BuildTree needs a non-empty list, which the count check guarantees here.
    /// </summary>
    private static AreaLayout CreateRandom(Dictionary<string, double> ratios) {
      if (ratios.Count > 0) {
        IEnumerable<string> keys = ratios.Keys.ToArray<string>();
        List<string> keyList = new List<string>();
        foreach (string key in keys) {
          keyList.Add(key);
        }
        List<string> shuffled = GeometryHelper.Shuffle<string>(keyList);
        List<AreaLayout> leaves = new List<AreaLayout>(shuffled.Count);
        foreach (string key in shuffled) {
          double ratio = ratios[key];
          AreaLayout leaf = new AreaLayout();
          leaf.Key = key;
          leaf.SetLeafRatio(ratio);
          leaves.Add(leaf);
        }
        return (AreaLayout.BuildTree(leaves, null));
      }
      else
        return (null);
    }

    /// <summary>
    /// Splits the list in half recursively: 5 leaves go 2 to the left and 3 to the right, giving a
    /// balanced tree whose leaf order follows the list. A single node is returned as is, only
    /// getting its Parent set.
    /// </summary>
    private static AreaLayout BuildTree(List<AreaLayout> nodes, AreaLayout parent) {
      AreaLayout node = null;
      if (nodes.Count != 1) {
        node = new AreaLayout();
        node.Orientation = ToggleState.Off;
        AreaLayout leftNode = AreaLayout.BuildTree(nodes.GetRange(0, nodes.Count / 2), node);
        AreaLayout rightNode = AreaLayout.BuildTree(nodes.GetRange(nodes.Count / 2, nodes.Count - (nodes.Count / 2)), node);
        node.Left = leftNode;
        node.Right = rightNode;
      }
      else
        node = nodes[0];
      node.Parent = parent;
      return (node);
    }

    /// <summary>
    /// Each pass toggles every inner node in random order and keeps a toggle only when the root
    /// Ratio moves closer to target, otherwise undoing it. Passes repeat until one brings no gain.
    /// Each kept toggle strictly shortens the distance, so the loop ends.
    /// </summary>
    private void Optimize(double target) {
      if (Key == null) {
        bool improved = true;
        while (improved) {
          improved = false;
          List<AreaLayout> nodes = GeometryHelper.Shuffle<AreaLayout>(GetInnerNodes());
          foreach (AreaLayout node in nodes) {
            double before = Ratio;
            node.Toggle();
            double after = Ratio;
            if (Math.Abs(after - target) < Math.Abs(before - target)) {
              improved = true;
            }
            else
              node.Toggle();
            // This test uses the toggled ratio even when the toggle was undone, but then the kept
            // ratio is at least as close, so the tree still fits.
            if (Math.Abs(after - target) < 0.01) {
              return;
            }
          }
        }
      }
      return;
    }

    /// <summary>
    /// Width over height of the subtree's box. Side by side, the widths add at equal height, so
    /// ratios 1.5 and 0.5 give 2.0. Stacked, the inverse ratios add, giving 1 / (1/1.5 + 1/0.5) =
    /// 0.375.
    /// </summary>
    public double Ratio {
      get {
        if (Key == null) {
          double leftRatio = Left.Ratio;
          double rightRatio = Right.Ratio;
          if (Orientation == ToggleState.Off) {
            return (leftRatio + rightRatio);
          }
          else
            return (1.0 / (1.0 / leftRatio + 1.0 / rightRatio));
        }
        else
          return (LeafRatio);
      }
    }

    /// <summary>
    /// Gives each child the share of bounds that matches its ratio and recurses, adding one
    /// PlacedRect per leaf to rects; a null list adds nothing.
    /// </summary>
    public void Arrange(ArrayList rects, Rect bounds) {
      if (rects != null) {
        if (Key != null) {
          PlacedRect placed = new PlacedRect(Key, bounds);
          rects.Add(placed);
          return;
        }
        else {
          double leftRatio = Left.Ratio;
          double rightRatio = Right.Ratio;
          Rect leftRect = default (Rect);
          Rect rightRect = default (Rect);
          // Side by side, each child's width is in proportion to its ratio: with ratios 1.5 and
          // 0.5 in a box 200 wide, the left child gets 150 and the right child 50.
          if (Orientation == ToggleState.Off) {
            // A random coin decides which child comes first, so repeated calls can mirror
            // placements without changing tile sizes.
            if (GeometryHelper.RandomBool()) {
              leftRect = new Rect(bounds.X, bounds.Y, bounds.Width * (leftRatio / (leftRatio + rightRatio)), bounds.Height);
              rightRect = new Rect(bounds.X + leftRect.Width, bounds.Y, bounds.Width - leftRect.Width, bounds.Height);
            }
            else {
              rightRect = new Rect(bounds.X, bounds.Y, bounds.Width * (rightRatio / (leftRatio + rightRatio)), bounds.Height);
              leftRect = new Rect(bounds.X + rightRect.Width, bounds.Y, bounds.Width - rightRect.Width, bounds.Height);
            }
          }
          else {
            if (GeometryHelper.RandomBool()) {
              // Stacked, heights follow the inverse ratios: ratios 1.5 and 0.5 give the left child
              // 0.667 / (0.667 + 2), which is 25% of the height.
              leftRect = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * (1.0 / leftRatio / (1.0 / leftRatio + 1.0 / rightRatio)));
              rightRect = new Rect(bounds.X, bounds.Y + leftRect.Height, bounds.Width, bounds.Height - leftRect.Height);
            }
            else {
              rightRect = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * (1.0 / rightRatio / (1.0 / leftRatio + 1.0 / rightRatio)));
              leftRect = new Rect(bounds.X, bounds.Y + rightRect.Height, bounds.Width, bounds.Height - rightRect.Height);
            }
          }
          Left.Arrange(rects, leftRect);
          Right.Arrange(rects, rightRect);
        }
      }
      return;
    }
  }
}
