namespace LorvoTec.Reuse
{
    public enum BucketBlend
    {
        None,           // opaque
        Normal,         // alpha blend
        /// <summary>
        /// Additive adds the source colour to the destination, so overlaps brighten.
        /// </summary>
        Additive,       // lighten blend
    }
}
