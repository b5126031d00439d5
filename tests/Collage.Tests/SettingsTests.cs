using System;
using System.IO;
using System.Linq;
using Collage;
using Xunit;

/// <summary>
/// Collage sizes, preferences kept between runs, the update-check clock and the licence state.
/// Each test keeps its files in a folder of its own: PersistentStore.FilePath, and the local
/// application data folder (XDG_DATA_HOME under Mono) that Registration uses.
/// </summary>
[Collection("files")]
public class SettingsTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "collage-tests-" + Guid.NewGuid());

    public SettingsTests()
    {
        Directory.CreateDirectory(this.folder);
        PersistentStore.FilePath = Path.Combine(this.folder, "preferences.json");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.folder);
    }

    public void Dispose()
    {
        Directory.Delete(this.folder, true);
    }

    [Fact]
    public void SizesConvertBetweenUnitsAndPixelsAtTheirResolution()
    {
        Assert.Equal(816, PrintSize.ToPixels(8.5, ScaleMode.Inches, 96));
        Assert.Equal(1181, PrintSize.ToPixels(10, ScaleMode.Centimeters, 300));
        Assert.Equal(793, PrintSize.ToPixels(210, ScaleMode.Millimeters, 96));
        Assert.Equal(2048, PrintSize.ToPixels(2048, ScaleMode.Pixels, 300));
        Assert.Equal(8.5, PrintSize.FromPixels(816, ScaleMode.Inches, 96), 6);
        Assert.Equal(10, PrintSize.FromPixels(1181, ScaleMode.Centimeters, 300), 2);
        Assert.Equal(2048, PrintSize.FromPixels(2048, ScaleMode.Pixels, 300));
        Assert.Equal(new[] { "inches", "cm", "mm", "pixels" }, new[] { ScaleMode.Inches, ScaleMode.Centimeters, ScaleMode.Millimeters, ScaleMode.Pixels }.Select(PrintSize.UnitName));
    }

    [Fact]
    public void SavedCustomSizesAreListedBeforeTheCustomSizeEntryUntilDeleted()
    {
        int standard = PrintSize.GetAllSizes().Count;
        PrintSize.SaveCustomSize(new PrintSize(12.5, 20, ScaleMode.Centimeters, 150, true, "Poster"), true);
        PrintSize.SaveCustomSize(new PrintSize(12.5, 20, ScaleMode.Centimeters, 150, true, "Poster"), true);
        PrintSize.SaveCustomSize(new PrintSize(640, 480, ScaleMode.Pixels, 96, true, ""), false);

        PrintSize[] sizes = PrintSize.GetAllSizes().Cast<PrintSize>().ToArray();
        Assert.Equal(standard + 2, sizes.Length);
        PrintSize poster = sizes[sizes.Length - 3];
        Assert.Equal("Poster (12.50 X 20.00 cm)", poster.Label);
        Assert.Equal(new[] { 738, 1181, 150 }, new[] { poster.PixelWidth, poster.PixelHeight, poster.Resolution });
        Assert.True(poster.OrientationMatters);
        Assert.Equal("640 X 480 pixels", sizes[sizes.Length - 2].Label);
        Assert.True(sizes.Last().IsCustomSize);
        Assert.Equal("Set Custom Size", sizes.Last().Label);

        // Preferences > Delete all custom sizes.
        PersistentStore.RemoveKey("collage_creator_pelvevio_custom_sizes");
        Assert.Equal(standard, PrintSize.GetAllSizes().Count);
    }

    [Fact]
    public void UpdateCheckIsDueUntilOneIsRecorded()
    {
        Assert.True(FirstRunMarker.GetAge() > TimeSpan.FromHours(20));
        FirstRunMarker.Touch();
        Assert.True(FirstRunMarker.GetAge() < TimeSpan.FromMinutes(1));
        Assert.False(PersistentStore.GetBool(""));
    }

    [Fact]
    public void TrialRunsThirtyDaysFromTheInstallationFlag()
    {
        Assert.Equal(0, Registration.GetTrialDaysLeft());
        Assert.True(Registration.IsTrialExpired());

        string appFolder = Path.Combine(this.folder, "{21FDB2BD-1C11-46A2-834C-5672955C30D1}");
        Directory.CreateDirectory(appFolder);
        File.Create(Path.Combine(appFolder, "{DB6D317D-AE37-43AF-9756-652CA429BCA4}")).Dispose();
        Assert.Equal(30, Registration.GetTrialDaysLeft());
        Assert.False(Registration.IsTrialExpired());
    }

    [Fact]
    public void AnActivationCodeThatNoKeySignedIsRefusedAndNotStored()
    {
        Assert.False(Registration.ValidateAndStoreRegCode("not an activation code"));
        Assert.False(Registration.ValidateAndStoreRegCode(string.Concat(Enumerable.Repeat("42da0123456789abcdefbd21", 11))));
        Assert.False(Registration.ValidateAndStoreRegCode(null));
        Assert.Null(Registration.LoadStoredRegCode());
    }
}
