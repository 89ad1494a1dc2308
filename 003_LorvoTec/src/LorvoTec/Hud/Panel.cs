namespace LorvoTec.Hud
{
    /// <summary>
    /// Used for a set of buttons mapped to items in an array
    /// </summary>
    public enum HudPanelButtonStickEnum
    {
        /// <summary>
        /// None is the zero value and the default for an unset field.
        /// </summary>
        None,
        Left,
        Right
    }
}
