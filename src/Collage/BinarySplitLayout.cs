/*
 * Splits a rectangle and a list of image keys into a binary tree of blocks, and lays out each leaf
 * with AreaLayout.Build. Split cuts the block at a random point along its longer side. It gives
 * the first half of the keys to one side and the rest to the other, and keeps the cut only when
 * both sub-blocks report Fits. Otherwise the block becomes a single leaf. Split must run before
 * ApplyLayout, which walks the tree depth-first, A before B, and passes one shared rectList to
 * every leaf's Arrange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Collage
{

	#region Class BinarySplitLayout
    
    internal class BinarySplitLayout
    {
        #region Fields

        /// <summary>
        /// The sub-blocks are set only when a split succeeds; a leaf has both null, and ApplyLayout
        /// checks this to choose between recursing and arranging.
        /// </summary>
        private BinarySplitLayout blockA;

        private BinarySplitLayout blockB;

        /// <summary>
        /// The leaf layout is built in the fallback branch of Split.
        /// </summary>
        private AreaLayout areaLayout;

        private List<String> imgKeysSorted;

        private Dictionary<String, Double> imgKeyToWidthMap;

        private Rect blockRect;

        #endregion Fields

        #region Protected fields

        /// <summary>
        /// Key lists shorter than this are never split; for example, four keys always become one
        /// leaf.
        /// </summary>
        public const int SplitThreshold = 5; // 5

        #endregion Protected fields

        public bool Fits;

        public BinarySplitLayout()
        {
        }

        public void Split(List<String> imgKeys, Dictionary<String, Double> imageWidthMap, Rect bounds)
        {
            if (imgKeys.Count <= 0)
            {
                return;
            }

            imgKeysSorted = GeometryHelper.SortedCopy<String>(imgKeys);

            imgKeyToWidthMap = new Dictionary<String, Double>();

            foreach (String imgKey in imgKeysSorted)
            {
                imgKeyToWidthMap[imgKey] = imageWidthMap[imgKey];
            }

            blockRect = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            // Reset here so that a skipped or failed split falls through to the leaf branch.
            Fits = false;
            if (imgKeys.Count >= SplitThreshold)
            {
                // The fraction lies in [0.4, 0.6). With a 1000 x 600 block and a fraction of 0.5,
                // A and B are each 500 x 600. A square block is cut along its width.
                double percentageSpaceUsed = 0.4 + GeometryHelper.RandomDouble() * 0.2;
                Rect nextRectBlockA, nextRectBlockB;
                if (bounds.Width >= bounds.Height)
                {
                    nextRectBlockA = new Rect(bounds.X, bounds.Y, bounds.Width * percentageSpaceUsed, bounds.Height);
                    nextRectBlockB = new Rect(bounds.X + nextRectBlockA.Width, bounds.Y, bounds.Width - nextRectBlockA.Width, bounds.Height);
                }
                else
                {
                    nextRectBlockA = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * percentageSpaceUsed);
                    nextRectBlockB = new Rect(bounds.X, bounds.Y + nextRectBlockA.Height, bounds.Width, bounds.Height - nextRectBlockA.Height);
                }
                // Keys are divided in the order given, not the sorted copy, so seven keys give A
                // three and B four.
                List<String> imgKeysA = imgKeys.GetRange(0, imgKeys.Count / 2);
                List<String> imgKeysB = imgKeys.GetRange(imgKeys.Count / 2, imgKeys.Count - (imgKeys.Count / 2));
                Dictionary<String, Double> imageWidthMapA = new Dictionary<String, Double>();
                foreach (String imgKey in imgKeysA)
                {
                    imageWidthMapA[imgKey] = imageWidthMap[imgKey];
                }
                Dictionary<String, Double> imageWidthMapB = new Dictionary<String, Double>();
                foreach (String imgKey in imgKeysB)
                {
                    imageWidthMapB[imgKey] = imageWidthMap[imgKey];
                }
                BinarySplitLayout aKdTreeBlockA = new BinarySplitLayout();
                aKdTreeBlockA.Split(imgKeysA, imageWidthMapA, nextRectBlockA);
                // B is built only after A fits, so a failing A skips all of B's work.
                if (aKdTreeBlockA.Fits)
                {
                    BinarySplitLayout aKdTreeBlockB = new BinarySplitLayout();
                    aKdTreeBlockB.Split(imgKeysB, imageWidthMapB, nextRectBlockB);
                    if (aKdTreeBlockB.Fits)
                    {
                        blockA = aKdTreeBlockA;
                        blockB = aKdTreeBlockB;
                        Fits = true;
                    }
                }
            }

            if (!Fits)
            {
                AreaLayout frame = AreaLayout.Build(imgKeyToWidthMap, blockRect.Width, blockRect.Height);

                // A leaf fits when its Ratio is within 0.01 of the block's width/height. A 400 x
                // 300 block (1.333) accepts 1.34 but not 1.35.
                bool aspectRatioMatching = Math.Abs(frame.Ratio - (blockRect.Width / blockRect.Height)) < 0.01;
                areaLayout = frame;
                Fits = aspectRatioMatching;
                blockA = null;
                blockB = null;
            }
        }

        public void ApplyLayout(ArrayList rectList, double scaleX, double scaleY)
        {
            if (blockA != null && blockB != null)
            {
                blockA.ApplyLayout(rectList, scaleX, scaleY);
                blockB.ApplyLayout(rectList, scaleX, scaleY);
            }
            else
            {
                // Block coordinates are divided by the scale factors before arranging, so a block
                // 200 wide with scaleX 2 is arranged 100 wide.
                areaLayout.Arrange(rectList, new Rect(blockRect.X / scaleX, blockRect.Y / scaleY, blockRect.Width / scaleX, blockRect.Height / scaleY));
            }
        }
    }
    #endregion Class
}
