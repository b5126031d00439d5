/*
 * Lays out weighted, named items inside a rectangle by recursive splitting. Arrange halves a list
 * of three or more names and cuts the area along its longer side at a random ratio, then recurses
 * into two child solvers. If both halves report a fit, they are kept as children. Otherwise all
 * items go to one TreemapNode, which counts as fitted only when its Extent is near 1.15 times the
 * area's width-to-height ratio. Emit then walks the resulting tree and passes each leaf its scaled
 * bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace App.Layout
{
    internal class LayoutSolver
    {
        public bool IsFitted;

        public const int SplitThreshold = 5;
        private Dictionary<string, double> itemWeights;
        private List<string> itemNames;
        private Rect bounds;

        private LayoutSolver firstChild;
        private LayoutSolver secondChild;
        private TreemapNode node;

        private static readonly Random Randomizer = new Random();

        public void Arrange(List<string> names, Dictionary<string, double> weights, Rect area, bool flag)
        {
            // Zero or one name returns before any field is set, so no node or children are built.
            if (names.Count <= 1)
                return;

            itemNames = new List<string>(names);
            itemWeights = new Dictionary<string, double>();

            foreach (string name in itemNames)
                itemWeights[name] = weights[name];

            bounds = new Rect(area.X, area.Y, area.Width, area.Height);
            IsFitted = false;

            if (names.Count >= 3)
            {
                // The ratio falls in [0.4, 0.6). For example, NextDouble 0.25 gives 0.45, so a
                // 200-wide area splits into widths 90 and 110.
                double ratio = 0.4 + Randomizer.NextDouble() * 0.2;
                Rect firstArea, secondArea;

                if (area.Width >= area.Height)
                {
                    firstArea = new Rect(area.X, area.Y, area.Width * ratio, area.Height);
                    secondArea = new Rect(area.X + firstArea.Width, area.Y, area.Width - firstArea.Width, area.Height);
                }
                else
                {
                    firstArea = new Rect(area.X, area.Y, area.Width, area.Height * ratio);
                    secondArea = new Rect(area.X, area.Y + firstArea.Height, area.Width, area.Height - firstArea.Height);
                }

                // Names keep their incoming order, and an odd count puts the extra one in the
                // second half. For example, five names split into 2 and 3.
                List<string> firstNames = names.GetRange(0, names.Count / 2);
                List<string> secondNames = names.GetRange(names.Count / 2, names.Count - names.Count / 2);

                Dictionary<string, double> firstWeights = new Dictionary<string, double>();
                foreach (string name in firstNames)
                    firstWeights[name] = weights[name];

                Dictionary<string, double> secondWeights = new Dictionary<string, double>();
                foreach (string name in secondNames)
                    secondWeights[name] = weights[name];

                LayoutSolver first = new LayoutSolver();
                first.Arrange(firstNames, firstWeights, firstArea, flag);
                // The second half is only tried if the first fits. Either failing leaves IsFitted
                // false, so all items fall through to a single layout.
                if (first.IsFitted)
                {
                    LayoutSolver second = new LayoutSolver();
                    second.Arrange(secondNames, secondWeights, secondArea, flag);
                    if (second.IsFitted)
                    {
                        firstChild = first;
                        secondChild = second;
                        IsFitted = true;
                    }
                }
            }

            if (!IsFitted)
            {
                TreemapNode layout = TreemapNode.BuildLayout(itemWeights, bounds.Width, bounds.Height, flag);
                // For a 300 by 200 area the target is 300 * 1.15 / 200 = 1.725, so Extents
                // strictly between -0.025 and 3.475 count as fitted.
                bool fitted = Math.Abs(layout.Extent - bounds.Width * 1.15 / bounds.Height) < 1.75;
                node = layout;
                IsFitted = fitted;
                // Clearing the children sends Emit down the leaf path for this solver.
                firstChild = null;
                secondChild = null;
            }
        }

        public void Emit(ArrayList output, double scaleX, double scaleY, bool flag)
        {
            // Children emit first-then-second, so output order follows the name split. A leaf
            // divides its stored bounds by the scale factors before arranging its node.
            if (firstChild != null && secondChild != null)
            {
                firstChild.Emit(output, scaleX, scaleY, flag);
                secondChild.Emit(output, scaleX, scaleY, flag);
            }
            else
                node.Arrange(output, new Rect(bounds.X / scaleX, bounds.Y / scaleY, bounds.Width / scaleX, bounds.Height / scaleY), flag);
        }
    }

    internal class Triplet
    {
        public double First;
        public double Second;
        public double Third;

        public Triplet(double first, double second, double third)
        {
            First = first;
            Second = second;
            Third = third;
        }
    }
}
