// Stand-in for XNA GamerServices (Xbox sign-in, profiles, presence and marketplace), which MonoGame does not have.
// A local gamer is signed in on each controller slot so the profile and storage flows proceed.
// Billing answers unpaid: IsTrialMode stays true and no marketplace request completes a purchase;
// only a test's own call to SimulateTrialMode may change that.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Mirrors the XNA GamerServices types with fixed answers, so that sign-in, presence and
    /// storage selection succeed without any platform service.
    /// </summary>
    public enum GamerPresenceMode
    {
        None,
        PlayingTheGame,
        WatchingCutscene,
        ConfiguringSettings,
        Preoccupied,
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }

    public static class Guide
    {
        static bool m_SimulateTrialMode = true;

        /// <summary>
        /// Always false here, unlike XNA, where it is true while the Guide overlay is showing.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        public static bool IsTrialMode { get { return m_SimulateTrialMode; } }

        // Only a test sets this: nothing in the game turns trial off.
        public static bool SimulateTrialMode { get { return m_SimulateTrialMode; } set { m_SimulateTrialMode = value; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            // no marketplace here: the purchase never completes, the game stays in trial
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(PlayerIndex.One, callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // The selector here shows no UI and runs the callback synchronously before returning,
            // unlike XNA, which completes later once the player picks a device.
            StorageSelectorResult result = new StorageSelectorResult(state, new StorageDevice());
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((StorageSelectorResult)result).Device;
        }

        class StorageSelectorResult : IAsyncResult
        {
            object m_State;
            public StorageDevice Device;

            public StorageSelectorResult(object state, StorageDevice device)
            {
                m_State = state;
                Device = device;
            }

            public object AsyncState { get { return m_State; } }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class GamerProfile
    {
        /// <summary>
        /// Always null here, unlike XNA, which gives the profile's gamer picture.
        /// </summary>
        public Texture2D GamerPicture { get { return null; } }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class Gamer
    {
        static SignedInGamerCollection m_SignedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers { get { return m_SignedInGamers; } }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        GamerPresence m_Presence = new GamerPresence();
        GamerPrivileges m_Privileges = new GamerPrivileges();
        GamerProfile m_Profile = new GamerProfile();

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex index)
        {
            PlayerIndex = index;
            Gamertag = "Player" + ((int)index + 1);
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPresence Presence { get { return m_Presence; } }
        public GamerPrivileges Privileges { get { return m_Privileges; } }

        public GamerProfile GetProfile()
        {
            return m_Profile;
        }
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        internal SignedInGamerCollection()
        {
            for (int i = 0; i < 4; i++)
                Add(new SignedInGamer((PlayerIndex)i));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
    }

    public class SignedOutEventArgs : EventArgs
    {
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
