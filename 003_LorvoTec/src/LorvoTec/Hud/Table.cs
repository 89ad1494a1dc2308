namespace LorvoTec.Hud
{
    public enum HudTableRowItemType
    {
        None,       // blank
        Text,       // generic text
        Int,        // integer value
        Float,      // float value
        /// <summary>
        /// An int cast truncates toward zero, so 59.9 shows as 59.
        /// </summary>
        Time        // int cast of float value
    }
}
