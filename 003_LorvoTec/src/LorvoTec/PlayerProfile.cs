/*
 * Tracks sign-in for four local player slots and runs a small per-slot login state machine.
 * PlayerProfileManager is a lazily created singleton that holds four PlayerProfile objects and
 * their default icons. Init stores each icon before building the matching profile, whose
 * constructor reads that icon back through the singleton and polls once. Each frame, the manager's
 * Update clears HasChanged and then updates every profile. A profile compares the gamer now at its
 * index with the last one seen, refreshes its tag, name, icon and purchase rights on a change, and
 * raises HasChanged.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;

namespace LorvoTec
{
    public class PlayerProfile
    {
        /// <summary>
        /// Copied into each profile at construction, so later changes affect only profiles created
        /// afterwards.
        /// </summary>
        public static bool DefaultMustHaveProfile = false;
        bool m_MustHaveProfile;
        bool m_MustBeOnline;
        ProfileState m_State;

        PlayerIndex m_Index;
        bool m_SignedIn;
        string m_Name;
        string m_GamerTag;
        Texture2D m_Icon;
        SignedInGamer m_Gamer;
        bool m_CanPurchase;
        /// <summary>
        /// Set by a sign-in change or by the Name setter, turned into the manager's HasChanged at
        /// the next Update, then cleared.
        /// </summary>
        bool m_DirtyFlag;

        public PlayerProfile(PlayerIndex ind)
        {
            m_Index = ind;
            m_State = ProfileState.Inactive;
            m_MustHaveProfile = DefaultMustHaveProfile;
            m_MustBeOnline = false;
            m_Gamer = null;
            m_Name = "guest";
            m_GamerTag = "NotSignedIn";
            // Requires the manager's icon table to be filled first; Init stores icon i just before
            // constructing profile i.
            m_Icon = PlayerProfileManager.GetInstance().DefaultIcon((int)m_Index);

            // Picks up a gamer already signed in; with nobody signed in, m_Gamer stays null and no
            // logout notification fires.
            Update();
        }

        /// <summary>
        /// State only drives the login flow when MustLogin is true; otherwise the next Update
        /// overwrites it with OK or NotAvailable.
        /// </summary>
        public void SetActive(bool Active)
        {
            if (Active)
                m_State = ProfileState.LogIn;
            else
                m_State = ProfileState.Inactive;
        }

        public bool MustLogin { get { return m_MustHaveProfile; } set { m_MustHaveProfile = value; } }
        public ProfileState State { get { return m_State; } }
        public string Name { get { return m_Name; } set { m_Name = GamerHelper.GetCleanPlayerName(value); m_DirtyFlag = true; } }
        public string GamerTag { get { return m_GamerTag; } }
        public Texture2D Icon { get { return m_Icon; } }
        public bool SignedIn { get { return m_SignedIn; } }
        public bool CanPurchase { get { return m_CanPurchase; } } 
        
        public void Update()
        {
            // poll gamer
            SignedInGamer InGamer = GamerHelper.GetSignedInGamer(m_Index);
            // Reference comparison: a sign-out, a new sign-in or a different gamer at the same
            // index all count as a change.
            if (InGamer != m_Gamer)
            {
                m_Gamer = InGamer;
                if (InGamer == null)
                {
                    m_GamerTag = "NotSignedIn";
                    m_SignedIn = false;
                    m_CanPurchase = false;
                    m_Icon = PlayerProfileManager.GetInstance().DefaultIcon((int)m_Index);

                    // Storage and game state hear of a logout only when a signed-in gamer
                    // disappears.
                    StorageManager.GetInstance().NotifyProfileLogout((int)m_Index);
                    GameStateStack.GetInstance().TriggerCustomEvent("ProfileLogout");
                }
                else
                {
                    m_SignedIn = true;
                    m_GamerTag = InGamer.Gamertag;
                    // Replaces any name set through the Name setter, without filtering it.
                    m_Name = InGamer.Gamertag;
                    m_Icon = InGamer.GetProfile().GamerPicture;
                    m_CanPurchase = InGamer.Privileges.AllowPurchaseContent;
                }

                m_DirtyFlag = true;
            }

            // set dirty
            if (m_DirtyFlag)
            {
                // Only ever set to true here; the manager resets it at the start of its own
                // Update, so it reflects the current pass.
                PlayerProfileManager.GetInstance().HasChanged = true;
            }
            m_DirtyFlag = false;

            if (m_MustHaveProfile)
            {
                switch (m_State)
                { 
                    case ProfileState.LogIn:
                        if (m_Gamer == null)
                        {
                            // Avoids reopening the guide while it is shown; a LogIn slot without a
                            // gamer prompts again once it closes.
                            if (!Guide.IsVisible)
                                Guide.ShowSignIn(1, m_MustBeOnline); // assume we just need one player
                        }
                        else
                        {
                            m_State = ProfileState.OK;
                        }
                        break;
                           
                    case ProfileState.OK:
                        if (m_Gamer == null)
                            m_State = ProfileState.LogIn;
                        break;

                    // Inactive and NotAvailable stay put; SetActive(true) starts the login flow.
                    default:
                        break;
                }
            }
            else 
            {
                // Without the login requirement the state simply mirrors sign-in, replacing
                // Inactive or LogIn.
                if (m_Gamer == null)
                    m_State = ProfileState.NotAvailable;
                else
                    m_State = ProfileState.OK;
            }
        }
    }

    public class PlayerProfileManager
    {
        static PlayerProfileManager Inst = null;

        PlayerProfile[] m_Profiles;
        Texture2D[] m_DefaultIcon;

        bool m_HasChanged;

        public static PlayerProfileManager GetInstance()
        {
            if (Inst == null)
                Inst = new PlayerProfileManager();
            return Inst;
        }

        public Texture2D DefaultIcon(int i) 
        {             
            // Valid for indices 0 to 3; entries stay null if Init received a null array.
            return m_DefaultIcon[i];
        }

        public bool HasChanged { get { return m_HasChanged; } set { m_HasChanged = value; }}

        void GamerSignedInHandler(object sender, SignedInEventArgs e)
        {
        }

        void GamerSignedOutHandler(object sender, SignedOutEventArgs e)
        {
        }

        public PlayerProfileManager()
        {
            m_Profiles = new PlayerProfile[4];
            m_DefaultIcon = new Texture2D[4];
        }

        public void Init(Texture2D[] DefaultTex)
        {
            // create player profiles for player IDs 0 .. 3
            for (int i = 0; i < 4; i++)
            {
                // A non-null array needs at least four entries.
                if (DefaultTex != null)
                    m_DefaultIcon[i] = DefaultTex[i];
                m_Profiles[i] = new PlayerProfile((PlayerIndex)i);
            }

            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(GamerSignedInHandler);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(GamerSignedOutHandler);
        }

        public void Update()
        {
            // Profile slots stay null until Init runs, so Update must follow Init.
            m_HasChanged = false;
            foreach (var Profile in m_Profiles)
            { 
                Profile.Update();
            }
        }

        public PlayerProfile Profile(int ind)
        {
            return m_Profiles[ind];
        }
    }
}
