using Microsoft.Xna.Framework;

namespace LorvoTec
{
    /// <summary>
    /// Sensor mode
    /// </summary>
    public enum InputManagerState
    {
        /// <summary>
        /// MasterSetup is the zero value, so a default InputManagerState starts in master setup.
        /// </summary>
        MasterSetup,    // master setup - master player action defined as in setup
        Setup,          // setup - collect all actions, return SetupError on error
        SetupError,     // setup error - action fired in failed setup, loops back to Setup
        InSession,      // in session, collect all registered actions, return InSessionError on unregistered action
        InSessionError, // in session error, action fired which isn't registered, loops back into InSession
    }
}
