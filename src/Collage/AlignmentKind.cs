namespace Collage {
    /// <summary>
    /// Pile border style, saved as an int under "bs": Plain, InstantPhoto, PostageStamp
    /// or both. Values run 0 through 3 in order; unset values default to Plain.
    /// </summary>
    public enum AlignmentKind : int {
        Plain = 0,
        InstantPhoto = 1,
        PostageStamp = 2,
        InstantPhotoAndStamp = 3,
    }
}
