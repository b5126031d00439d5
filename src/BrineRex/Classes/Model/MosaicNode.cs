/*
 * Builds a binary tree of pictures, shapes it so the whole collage matches a target
 * width-to-height ratio, and lays the tree out as rectangles. Leaves hold a picture and its aspect
 * ratio. Inner nodes join two subtrees side by side or stacked, and ratio is recomputed from the
 * leaves on each read. prepareFromNsImagesToBestFit repeatedly builds shuffled balanced trees,
 * flips joins in improveTowards until they are near the target, and keeps the tree whose smallest
 * tile edge in pixels is largest. addMosaicPositionsTo turns a tree into MosaicPosition rects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections;

namespace BrineRex.Classes.Model
{
    class MosaicNode
    {
        MosaicNode leftNode, rightNode, parent;
        /// <summary>
        /// A non-null picture marks a leaf; only inner nodes use leftNode, rightNode and join.
        /// </summary>
        String picture;
        /// <summary>
        /// Width-to-height ratio, meaningful only on leaves; inner nodes derive theirs in ratio.
        /// </summary>
        double _ratio;
        TCJoin join;

        /// <summary>
        /// Side by side, the children share a height, so their widths add: two squares of ratio 1.0
        /// give 2.0. Stacked, they share a width, so their heights (1 / ratio) add: 1 / (1 + 1) =
        /// 0.5. Each read walks the whole subtree.
        /// </summary>
        public double ratio
        {
            get
            {
                if (picture != null) return _ratio;
                else
                {
                    double leftRatio = leftNode.ratio;
                    double rightRatio = rightNode.ratio;
                    if (join == TCJoin.TCLeftRightJoin) return leftRatio + rightRatio;
                    else return 1.0 / (1.0 / leftRatio + 1.0 / rightRatio);
                }
            }
        }

        private void setLeafRatio(double inRatio)
        {
            _ratio = inRatio;
        }

        private Int32 numberOfLeafs()
        {
            if (picture != null) return 1; //is leaf
            else return leftNode.numberOfLeafs() + rightNode.numberOfLeafs();
        }

        /// <summary>
        /// Lists inner nodes in order: left subtree, this node, then right subtree; a leaf gives an
        /// empty list.
        /// </summary>
        private List<MosaicNode> listOfNonLeafs()
        {
            if (picture != null) return new List<MosaicNode>(); //is leaf
            else
            {
                List<MosaicNode> leftList = leftNode.listOfNonLeafs();
                List<MosaicNode> rightList = rightNode.listOfNonLeafs();
                List<MosaicNode> allList = new List<MosaicNode>(leftList.Count + rightList.Count + 1);
                allList.AddRange(leftList);
                allList.Add(this);
                allList.AddRange(rightList);
                return allList;
            }
        }

        private void switchJoin()
        {
            if (join == TCJoin.TCLeftRightJoin) join = TCJoin.TCUpDownJoin;
            else join = TCJoin.TCLeftRightJoin;
        }

        /// <summary>
        /// Scores a tree by laying it out in the unit rect, scaling to pixels and taking the
        /// smallest tile width or height. The random child order in addMosaicPositionsTo does not
        /// change tile sizes, so the score is stable. A 0.25 × 0.5 tile in an 800 × 600 collage
        /// scores min(200, 300) = 200.
        /// </summary>
        private double getLeastSizeInPixelsOfSmallestDimensionForCollageWidth(double width, double height)
        {
            ArrayList mosaicPositions = new ArrayList(this.numberOfLeafs());
            this.addMosaicPositionsTo(mosaicPositions, new Rect(0, 0, 1, 1));
            // Starts above any expected tile edge so the first tile sets the minimum.
            double leastSize = 99999999.0;
            foreach (MosaicPosition mosaicPosition in mosaicPositions)
            {
                if (mosaicPosition.positionRect.Width * width < leastSize) leastSize = mosaicPosition.positionRect.Width * width;
                if (mosaicPosition.positionRect.Height * height < leastSize) leastSize = mosaicPosition.positionRect.Height * height;
            }
            return leastSize;
        }

        /// <summary>
        /// Returns null for no images. In each of 500 rounds, a current tree within 0.01 of the
        /// target ratio is scored and kept if its smallest tile edge beats the best so far. A fresh
        /// random tree then replaces the current one when it is within 0.01 or closer. When nothing
        /// was scored, the current tree is returned, which is then the closest to the target seen.
        /// </summary>
        public static MosaicNode prepareFromNsImagesToBestFit(Dictionary<String, double> imageWidthToHeightDict, double width, double height)
        {
            if (imageWidthToHeightDict.Count <= 0) return null;
            double targetRatio = width / height;
            MosaicNode currentBestVersion = null;
            MosaicNode currentVersion = MosaicNode.prepareFromNsImages(imageWidthToHeightDict);
            currentVersion.improveTowards(targetRatio);
            // Zero until the first qualifying tree supplies a real score.
            double currentBestLeastSize = 0;
            for (int round = 0; round < 500; round++)
            {
                //checking if the randomly generated collage is good enough for being currentBestVersion
                if (Math.Abs(currentVersion.ratio - targetRatio) < 0.01)
                {
                    //if it is, then calculating the size
                    if (currentBestVersion == null)
                    {
                        currentBestVersion = currentVersion;
                        currentBestLeastSize = currentBestVersion.getLeastSizeInPixelsOfSmallestDimensionForCollageWidth(width, height);
                    }
                    double newLeastSize = currentVersion.getLeastSizeInPixelsOfSmallestDimensionForCollageWidth(width, height);

                    //checking if it's bigger than the previous biggest-seen size
                    if (newLeastSize > currentBestLeastSize)
                    {
                        currentBestVersion = currentVersion;
                        currentBestLeastSize = newLeastSize;
                    }
                }

                //now regenerating the random collage
                MosaicNode bestVersion = MosaicNode.prepareFromNsImages(imageWidthToHeightDict);
                bestVersion.improveTowards(targetRatio);
                // currentVersion only changes to a tree closer to the target or within 0.01 of it,
                // so the same tree may be scored in several rounds.
                if (Math.Abs(bestVersion.ratio - targetRatio) < 0.01 || Math.Abs(bestVersion.ratio - targetRatio) < Math.Abs(currentVersion.ratio - targetRatio))
                {
                    currentVersion = bestVersion;
                }
            }
            if (currentBestVersion != null) return currentBestVersion;
            else return currentVersion;
        }

        /// <summary>
        /// Shuffles the image names and builds a balanced tree of leaves in that order, with every
        /// join side by side; an empty dictionary gives null.
        /// </summary>
        private static MosaicNode prepareFromNsImages(Dictionary<String, double> imageWidthToHeightDict)
        {
            if (imageWidthToHeightDict.Count <= 0) return null;
            String[] nsOriginalImages = imageWidthToHeightDict.Keys.ToArray();
            List<String> nsImageNamesList = new List<string>();
            foreach (String anImageString in nsOriginalImages)
            {
                nsImageNamesList.Add(anImageString);
            }
            List<String> randomShuffled = UtilityFunctions.randomlyShuffledNewArray(nsImageNamesList);
            List<MosaicNode> leafArray = new List<MosaicNode>(randomShuffled.Count);
            foreach (String anImageString in randomShuffled)
            {
                double anImageWidthToHeight = imageWidthToHeightDict[anImageString];
                MosaicNode node = new MosaicNode();
                node.picture = anImageString;
                node.setLeafRatio(anImageWidthToHeight);
                leafArray.Add(node);
            }
            return MosaicNode.prepareTreeFromLeafs(leafArray, null);
        }

        /// <summary>
        /// Needs at least one leaf. It splits the list at Count / 2, so five leaves go two to the
        /// left and three to the right, and recurses down to single leaves. Each inner node starts
        /// as a left-right join, and every node gets its parent link.
        /// </summary>
        private static MosaicNode prepareTreeFromLeafs(List<MosaicNode> leafArray, MosaicNode parent)
        {
            MosaicNode result;
            if (leafArray.Count == 1)
            {
                result = leafArray[0];
            }
            else
            {
                result = new MosaicNode();
                result.join = TCJoin.TCLeftRightJoin;
                MosaicNode left = prepareTreeFromLeafs(leafArray.GetRange(0, leafArray.Count / 2), result);
                MosaicNode right = prepareTreeFromLeafs(leafArray.GetRange(leafArray.Count / 2, leafArray.Count - leafArray.Count / 2), result);
                result.leftNode = left;
                result.rightNode = right;
            }

            result.parent = parent;
            return result;
        }

        /// <summary>
        /// Greedy search. Each pass visits the inner nodes in random order, flips each join, and
        /// keeps the flip only if the root ratio moves closer to the target, otherwise flips it
        /// back. Passes repeat until one changes nothing; each kept flip strictly shrinks the
        /// distance, so the loop ends.
        /// </summary>
        private void improveTowards(double targetRatio)
        {
            if (picture != null) return; //is leaf
            Boolean switchedSomething = true;
            while (switchedSomething)
            {
                switchedSomething = false;
                List<MosaicNode> shuffledNonLeafs;
                shuffledNonLeafs = UtilityFunctions.randomlyShuffledNewArray<MosaicNode>(listOfNonLeafs());
                foreach (MosaicNode switchNode in shuffledNonLeafs)
                {
                    double ratioBeforeSwitching = this.ratio;
                    switchNode.switchJoin();
                    double ratioAfterSwitching = this.ratio;
                    if (Math.Abs(ratioAfterSwitching - targetRatio) < Math.Abs(ratioBeforeSwitching - targetRatio))
                    {
                        switchedSomething = true;
                    }
                    else
                    {
                        switchNode.switchJoin(); //switch back if it was a bad idea...
                    }

                    // Returning here leaves the tree within 0.01 either way: if the flip was
                    // undone, the ratio before it was at least as close as the one after.
                    if (Math.Abs(ratioAfterSwitching - targetRatio) < 0.01)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Splits fitRect between the children in proportion to their shapes and recurses, adding
        /// one MosaicPosition per leaf; a null list adds nothing. Which child comes first is
        /// random, so one tree can yield mirrored arrangements.
        /// </summary>
        public void addMosaicPositionsTo(ArrayList posArray, Rect fitRect)
        {
            if (posArray == null) return;
            if (picture != null) //is leaf
            {
                MosaicPosition tcmpos = new MosaicPosition(picture, fitRect);
                posArray.Add(tcmpos);
                return;
            }
            double leftRatio = leftNode.ratio;
            double rightRatio = rightNode.ratio;
            Rect leftRect, rightRect;
            if (join == TCJoin.TCLeftRightJoin)
            {
                if (UtilityFunctions.randomBool())
                {
                    // Side by side, width is shared in proportion to ratio: ratios 1 and 2 in a
                    // unit rect give widths 1/3 and 2/3. The second rect takes the remainder so
                    // the pair fills fitRect exactly.
                    leftRect = new Rect(fitRect.X, fitRect.Y, fitRect.Width * (leftRatio / (leftRatio + rightRatio)), fitRect.Height);
                    rightRect = new Rect(fitRect.X + leftRect.Width, fitRect.Y, fitRect.Width - leftRect.Width, fitRect.Height);
                }
                else
                {
                    rightRect = new Rect(fitRect.X, fitRect.Y, fitRect.Width * (rightRatio / (leftRatio + rightRatio)), fitRect.Height);
                    leftRect = new Rect(fitRect.X + rightRect.Width, fitRect.Y, fitRect.Width - rightRect.Width, fitRect.Height);
                }
            }
            else
            {
                if (UtilityFunctions.randomBool())
                {
                    // Stacked, height is shared in proportion to 1 / ratio: ratios 1 and 2 give
                    // heights 2/3 and 1/3.
                    leftRect = new Rect(fitRect.X, fitRect.Y, fitRect.Width, fitRect.Height * ((1.0 / leftRatio) / (1.0 / leftRatio + 1.0 / rightRatio)));
                    rightRect = new Rect(fitRect.X, fitRect.Y + leftRect.Height, fitRect.Width, fitRect.Height - leftRect.Height);
                }
                else
                {
                    rightRect = new Rect(fitRect.X, fitRect.Y, fitRect.Width, fitRect.Height * ((1.0 / rightRatio) / (1.0 / leftRatio + 1.0 / rightRatio)));
                    leftRect = new Rect(fitRect.X, fitRect.Y + rightRect.Height, fitRect.Width, fitRect.Height - rightRect.Height);
                }
            }
            leftNode.addMosaicPositionsTo(posArray, leftRect);
            rightNode.addMosaicPositionsTo(posArray, rightRect);
        }

    }//end of class MosaicNode

}
