using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Collage;
using Xunit;

/// <summary>
/// The arrangement logic of the layouts, through the program's own classes.
/// </summary>
public class LayoutTests
{
    private static Dictionary<string, double> Ratios(int count)
    {
        Dictionary<string, double> ratios = new Dictionary<string, double>();
        for (int i = 0; i < count; i++)
        {
            ratios["picture" + i + ".jpg"] = new[] { 1.5, 0.75, 1.0, 1.33 }[i % 4];
        }
        return ratios;
    }

    [Fact]
    public void MosaicSplitGivesEachPictureOneRectAndFillsTheAreaWithoutOverlap()
    {
        Dictionary<string, double> ratios = Ratios(12);
        Rect area = new Rect(0, 0, 1200, 800);
        BinarySplitLayout layout = new BinarySplitLayout();
        layout.Split(ratios.Keys.ToList(), ratios, area);
        ArrayList rects = new ArrayList();
        layout.ApplyLayout(rects, 1.0, 1.0);

        List<PlacedRect> placed = rects.Cast<PlacedRect>().ToList();
        Assert.Equal(ratios.Keys.OrderBy(k => k), placed.Select(p => p.PicturePath).OrderBy(k => k));
        Rect slack = new Rect(-1e-6, -1e-6, area.Width + 2e-6, area.Height + 2e-6);
        Assert.All(placed, p => Assert.True(slack.Contains(p.Bounds), p.Bounds + " leaves the area"));
        Assert.Equal(area.Width * area.Height, placed.Sum(p => p.Bounds.Width * p.Bounds.Height), 6);
    }

    [Fact]
    public void MosaicCellsKeepThePictureRatiosWhenTheAreaHasTheLayoutRatio()
    {
        Dictionary<string, double> ratios = Ratios(5);
        AreaLayout layout = AreaLayout.Build(ratios, 1000, 700);
        ArrayList rects = new ArrayList();
        layout.Arrange(rects, new Rect(0, 0, 100 * layout.Ratio, 100));

        Assert.Equal(5, rects.Count);
        foreach (PlacedRect rect in rects)
        {
            Assert.Equal(ratios[rect.PicturePath], rect.AspectRatio(), 6);
        }
    }

    [Fact]
    public void AreaLayoutOfNoPicturesIsNull()
    {
        Assert.Null(AreaLayout.Build(new Dictionary<string, double>(), 100, 100));
    }

    [Fact]
    public void GridGrowsByTheRowOrColumnThatKeepsCellsSquarest()
    {
        // Rows come back in Width and columns in Height, as GridLayout and PhotoArrangement read them.
        PixelSize landscape = GeometryHelper.ComputeGridSize(1200, 800, 1, 1, 7);
        Assert.Equal(new[] { 2, 4 }, new[] { landscape.Width, landscape.Height });
        PixelSize portrait = GeometryHelper.ComputeGridSize(800, 1200, 1, 1, 7);
        Assert.Equal(new[] { 4, 2 }, new[] { portrait.Width, portrait.Height });
        // A grid that already holds the pictures keeps its rows and columns.
        PixelSize kept = GeometryHelper.ComputeGridSize(1200, 800, 3, 1, 2);
        Assert.Equal(new[] { 3, 1 }, new[] { kept.Width, kept.Height });
    }

    [Fact]
    public void PolygonPictureMeasuresItsEdgesAndInsetsOnlyBorderVertices()
    {
        ArrayList square = new ArrayList { new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(0, 1) };
        PolygonPicture picture = new PolygonPicture("a.jpg", square);
        Dictionary<string, double> stats = picture.GetEdgeLengthStats(400, 300);
        Assert.Equal(400, stats["biggest"]);
        Assert.Equal(0, stats["biggesti"]);
        Assert.Equal(300, stats["smallest"]);
        Assert.Equal(1, stats["smallesti"]);

        // Border vertices move in by the inset, then the corners move in by it again.
        Point first = (Point)picture.GetInsetVertices(400, 300, 10)[0];
        Assert.Equal(20, first.X, 6);
        Assert.Equal(20, first.Y, 6);
        ArrayList inner = new ArrayList { new Point(0.5, 0), new Point(1, 1), new Point(0, 1) };
        Assert.Equal(new Rect(0, 0, 1, 1), new PolygonPicture("b.jpg", inner).GetBounds());
    }
}
