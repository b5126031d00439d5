namespace Collage
{
    /// <summary>
    /// The licence state that Registration.GetSettings returns: Size25 unregistered or in trial, Size30 registered.
    /// </summary>
    public enum FontSizeOption
    {
        Size25 = 25,
        Size30 = 30
    }
}
