using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Collage;
using Xunit;

public class LayoutTests
{
    [Fact]
    public void Smoke()
    {
        PixelSize size = new PixelSize(1, 2);
        Assert.Equal(2, size.Height);
    }
}
