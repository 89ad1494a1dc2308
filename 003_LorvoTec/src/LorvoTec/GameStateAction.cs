using System;

namespace LorvoTec
{
    public enum GameStateAction
    {
        Push,               // push the new state - after current state has a chance to init
        PushRemoveAll,      // remove all states in stack first, then push
        Pop                 // pop current state
    }

    /// <summary>
    /// When Initialised is true, Update skips State.Initialise on a push. AddCommand always clears
    /// it.
    /// </summary>
    public struct GameStateStackRequest
    {
        public GameStateAction Action;
        public GameState State;
        public bool Initialised;
    }
}
