namespace LorvoTec.Hud
{
    /// <summary>
    /// Goes where next on activate
    /// </summary>
    enum MenuAction
    {
        None,               // do nothing
        PushState,          // push encoded state next
        PushStateRemoveAll, // as push after removing all existing states
        PopState,           // pop next state
        ReplaceState,       // replace next state
        ShowMarket,         // jump to market
        CustomEvent,            // fire Callback.CustomEvent(CustomEvent)
        Exit
    }

    /// <summary>
    /// State changes affect highlight - 1 and 2 inc. textures and shaders
    /// </summary>
    enum MenuState
    {
        /// <summary>
        /// Normal is the zero value, so a default MenuState starts as Normal.
        /// </summary>
        Normal,
        Activated,
        PostActivate
    }

    /// <summary>
    /// State changes affect transition into/out of screen
    /// </summary>
    enum MenuDescState
    {
        /// <summary>
        /// Normal is the zero value, so a default MenuDescState has no fade in progress.
        /// </summary>
        Normal,
        FadeIn,
        FadeOut
    }
}
