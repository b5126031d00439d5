using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Collage;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// What a design file keeps of each picture: written as the program writes it, through Json.NET,
/// and read back.
/// </summary>
public class ModelStateTests
{
    private static T RoundTrip<T>(PictureItem item) where T : PictureItem, new()
    {
        string json = JsonConvert.SerializeObject(item.ToDictionary());
        T read = new T();
        read.ReadState(JsonConvert.DeserializeObject<Dictionary<object, object>>(json));
        return read;
    }

    [Fact]
    public void PilePictureKeepsItsPlacementCentreShapeAndSize()
    {
        PipeSection section = new PipeSection("c:/photos/a.jpg", 0.25, 0.75, 0.1, 0.3, OffsetIndex.Five);
        section.Placement = new ImagePlacement(0.4, 0.6, 0.5);
        section.SwitchHeight = 1.2;

        PipeSection read = RoundTrip<PipeSection>(section);

        Assert.Equal("c:/photos/a.jpg", read.PicturePath);
        Assert.Equal(new[] { 0.4, 0.6, 0.5 }, new[] { read.Placement.CenterX, read.Placement.CenterY, read.Placement.Scale });
        Assert.Equal(new Point(0.25, 0.75), read.Center);
        Assert.Equal(OffsetIndex.Five, read.Shape);
        Assert.Equal(new[] { 0.1, 0.3, 1.2 }, new[] { read.Radius, read.Spacing, read.SwitchHeight });
    }

    [Fact]
    public void MissingValuesReadBackAsTheirDefaults()
    {
        PipeSection section = new PipeSection(" ", 0.5, 0.5, 0.1, 0.3);
        section.SwitchHeight = 0;

        PipeSection read = RoundTrip<PipeSection>(section);

        Assert.Null(read.PicturePath);
        Assert.Null(read.Placement);
        Assert.Equal(OffsetIndex.Minus1, read.Shape);
        Assert.Equal(-1.0, read.SwitchHeight);
        Assert.Equal(-1.0, RoundTrip<GalleryItem>(new GalleryItem("b.jpg")).WidthToHeight);
    }

    [Fact]
    public void MosaicGalleryAndPolygonCellsKeepTheirGeometry()
    {
        Assert.Equal(new Rect(0.1, 0.2, 0.3, 0.4), RoundTrip<PlacedRect>(new PlacedRect("a.jpg", new Rect(0.1, 0.2, 0.3, 0.4))).Bounds);
        Assert.True(RoundTrip<FrameTile>(new FrameTile("a.jpg", new Rect(0, 0, 1, 1), true)).IsCenter);
        Assert.Equal(1.5, RoundTrip<GalleryItem>(new GalleryItem("b.jpg") { WidthToHeight = 1.5 }).WidthToHeight);
        ArrayList vertices = new ArrayList { new Point(0, 0), new Point(1, 0.5), new Point(0, 1) };
        Assert.Equal(vertices, RoundTrip<PolygonPicture>(new PolygonPicture("c.jpg", vertices)).Vertices);
    }
}
