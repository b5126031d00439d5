namespace App.Layout
{
    public enum Stage
    {
        /// <summary>
        /// Zero, so default(Stage) and unset fields read as First.
        /// </summary>
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
    }
}
