/*
 * Tracks up to four gamepads plus a keyboard that stands in for the fourth pad, and runs a join
 * state machine on top of them. Update is meant to run once per frame. It shifts current pad state
 * into previous state, reads new state, drives rumble output, folds keyboard keys into slot 3, and
 * then advances the MasterSetup → Setup → InSession state and the matching error states. Game code
 * reads pads either directly by pad index or through the join-order remap, which turns a game
 * player number into a pad. InputHelperDPad turns these frames into latched up, down, left and
 * right presses from the D-pad or the left stick.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace LorvoTec
{
    /// <summary>
    /// A value type, so every getter below returns a copy; changing the returned struct does not
    /// change the manager's stored state. A default instance has Active false, Index One and two
    /// default states that report no buttons down.
    /// </summary>
    public struct InputPlayer
    {
        public bool Active;
        public PlayerIndex Index;
        public GamePadState CurState;
        public GamePadState PrevState;

        public InputPlayer(PlayerIndex indx)
        {
            Active = false;
            Index = indx;
            CurState = new GamePadState();
            PrevState = new GamePadState();
        }

        /// <summary>
        /// Gives true only on the frame a button goes from up to down, which needs PrevState to
        /// hold the previous frame. A button held across frames, or a default pair of states, gives
        /// false.
        /// </summary>
        public bool JustPressed(Buttons buttons)
        {
            if ((PrevState.IsButtonUp(buttons)) && (CurState.IsButtonDown(buttons)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the four D-pad buttons into a vector with up as +Y and right as +X. Opposite
        /// buttons held together cancel, for example up plus down gives Y = 0.
        /// </summary>
        public Vector2 GetDPadStick()
        {
            Vector2 ret = new Vector2(0.0f, 0.0f);
            if (CurState.IsButtonDown(Buttons.DPadUp))
                ret.Y += 1.0f;
            if (CurState.IsButtonDown(Buttons.DPadDown))
                ret.Y -= 1.0f;
            if (CurState.IsButtonDown(Buttons.DPadLeft))
                ret.X -= 1.0f;
            if (CurState.IsButtonDown(Buttons.DPadRight))
                ret.X += 1.0f;
            return ret;
        }
    }

    public class InputManager
    {
        public static InputManager GetInstance()
        {
            if (Inst == null)
            {
                Inst = new InputManager();
            }
            return Inst;
        }

        /// <summary>
        /// Filled on the first GetInstance call. The constructor is public, so a separately
        /// constructed manager would not be this instance.
        /// </summary>
        private static InputManager Inst;

        /// <summary>
        /// Holds -1 until someone presses Start in MasterSetup, and is set back to -1 by Reset.
        /// Lookups that fall back to the master can therefore return -1.
        /// </summary>
        private int m_MasterInput;
        InputManagerState m_State;
        private bool m_KeyboardActive;

        InputPlayer[] m_Inputs;
        RumbleHub[] m_Rumbles;
        /// <summary>
        /// Pads are stored in join order. For example, if pad 2 joins first and then pad 0, the
        /// list is [2,0] and game player 1 reads pad 0. Remove before each Add stops a pad from
        /// appearing twice.
        /// </summary>
        List<int> m_ActiveTeamRemap;//synchs Game player indx [0,1,2,3] w/ Index into Player Inputs [ 0 .. 3 ]

        /// <summary>
        /// True only on an Update that moves into SetupError or InSessionError, so callers can
        /// react once per failure. It is also true from construction until the first Update.
        /// </summary>
        private bool m_TriggerError;
        public bool TriggerError { get { return m_TriggerError; } }

        private bool m_Vibration;

        public InputManagerState State { get { return m_State; } }
        /// <summary>
        /// Calls Reset, which touches PlayerProfileManager for all four slots, so that manager must
        /// be usable whenever this one is created.
        /// </summary>
        public InputManager()
        {
            m_Inputs = new InputPlayer[4];
            m_Inputs[0] = new InputPlayer(PlayerIndex.One);
            m_Inputs[1] = new InputPlayer(PlayerIndex.Two);
            m_Inputs[2] = new InputPlayer(PlayerIndex.Three);
            m_Inputs[3] = new InputPlayer(PlayerIndex.Four);
            m_Rumbles = new RumbleHub[4];
            m_Rumbles[0] = new RumbleHub();
            m_Rumbles[1] = new RumbleHub();
            m_Rumbles[2] = new RumbleHub();
            m_Rumbles[3] = new RumbleHub();
            m_ActiveTeamRemap = new List<int>(4);
            m_TriggerError = true;
            m_Vibration = true;
            this.Reset();
        }

        public void SetVibration(bool b)
        {
            m_Vibration = b;
        }

        /// <summary>
        /// Goes back to waiting for a master: the keyboard slot is latched off, the remap is
        /// emptied, and every pad and player profile is marked inactive.
        /// </summary>
        public void Reset()
        {
            this.m_KeyboardActive = false;
            m_MasterInput = -1;
            m_State = InputManagerState.MasterSetup;
            m_ActiveTeamRemap.Clear();
            for (int i = 0; i < 4; ++i)
            {
                m_Inputs[i].Active = false;
                PlayerProfileManager.GetInstance().Profile(i).SetActive(false);
            }
        }

        /// <summary>
        /// Counts the Active flags. This can differ from ActiveTeamCount, because EndSession and
        /// Setup keep the flags and the remap in step, but MasterSetup does not check them.
        /// </summary>
        public int ActiveCount()
        {
            int res = 0;
            for (int i = 0; i < 4; ++i)
            {
                if (m_Inputs[i].Active)
                {
                    res++;
                }
            }
            return res;
        }
        public int MasterIndex()
        {
            return m_MasterInput;
        }
        public InputPlayer DirectPadStateMaster()
        {
            return this.DirectPadState(m_MasterInput);
        }
        public RumbleHub RumbleHubMaster()
        {
            return m_Rumbles[m_MasterInput];
        }
        /// <summary>
        /// Maps a game player to a pad first, so rumble follows the pad that player joined with.
        /// </summary>
        public RumbleHub RumbleHub(int RemapPlayer)
        {
            return m_Rumbles[GetRemapFor(RemapPlayer)];
        }
        /// <summary>
        /// Game players past the end of the remap fall back to the master pad, or -1 before a
        /// master exists.
        /// </summary>
        public int GetRemapFor(int RemapPlayer)
        {
            if (RemapPlayer < m_ActiveTeamRemap.Count)
            {
                return m_ActiveTeamRemap[RemapPlayer];
            }
            return m_MasterInput;
        }
        public int InputConnectedCount()
        {
            int res = 0;
            for (int i = 0; i < 4; ++i)
            {
                if (IsInputConnected(i))
                {
                    res++;
                }
            }
            return res;
        }
        /// <summary>
        /// Takes a raw pad index (0–3), not a game player. -1 means the master, and with no master
        /// yet it returns an empty default InputPlayer instead of indexing the array.
        /// </summary>
        public InputPlayer DirectPadState(int PadIndex)
        {
            if (PadIndex == -1)
            {
                PadIndex = m_MasterInput;
            }
            if (PadIndex == -1)
            {
                return new InputPlayer();
            }
            return m_Inputs[PadIndex];
        }

        public int ActiveTeamCount()
        {
            return m_ActiveTeamRemap.Count;
        }
        /// <summary>
        /// Unlike GetRemapFor, a game player past the end of the remap gets an empty default state
        /// here, not the master's pad.
        /// </summary>
        public InputPlayer PadState(int RemapPlayer)
        {
            if (RemapPlayer < m_ActiveTeamRemap.Count)
            {
                int RealPad = m_ActiveTeamRemap[RemapPlayer];
                return m_Inputs[RealPad];
            }

            return new InputPlayer();
        }

        //call when the game actually starts
        public void StartSession(int PlayerCount)
        {
            this.m_State = InputManagerState.InSession;
        }
        /// <summary>
        /// Puts the team back to the master alone. The remap becomes [master] and only the master's
        /// Active flag stays set, so others must press Start again to rejoin.
        /// </summary>
        public void EndSession()
        {
            this.m_State = InputManagerState.Setup;
            m_ActiveTeamRemap.Clear();
            m_ActiveTeamRemap.Add(m_MasterInput);
            for (int i = 0; i < 4; ++i)
            {
                m_Inputs[i].Active = (i == m_MasterInput);
            }
        }

        /// <summary>
        /// Slot 3 counts as connected while the keyboard is latched active, even if no fourth pad
        /// is plugged in.
        /// </summary>
        private bool IsInputConnected(int Index)
        {
            if (Index == 3)
            {
                if (m_KeyboardActive)
                {
                    return true;
                }
            }
            return m_Inputs[Index].CurState.IsConnected;
        }

        /// <summary>
        /// Feeds all four pads into one helper, so a press on any pad, joined or not, sets its
        /// flags.
        /// </summary>
        public void TotalUpdateHelper(InputHelperDPad helper)//updates helper from all 4 inputs
        {
            for (int i = 0; i < 4; ++i)
            {
                helper.Update(m_Inputs[i]);
            }
        }
        public bool TotalJustPressed(Buttons but)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (m_Inputs[i].JustPressed(but))
                {
                    return true;
                }
            }
            return false;
        }

        public bool TotalIsButtonDown(Buttons but)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (m_Inputs[i].CurState.IsButtonDown(but))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds up the left sticks without clamping, so two pads held fully right give X = 2.
        /// </summary>
        public Vector2 TotalStickLeft()
        {
            Vector2 ret = new Vector2(0.0f, 0.0f);
            for (int i = 0; i < 4; ++i)
            {
                ret += m_Inputs[i].CurState.ThumbSticks.Left;
            }
            return ret;
        }

        /// <summary>
        /// Must run once per frame and before any JustPressed query, because it is the only place
        /// PrevState moves forward.
        /// </summary>
        public void Update()
        {
            // While the system guide is open, copying current into previous makes every
            // JustPressed false for that frame. Motors are stopped, rumble timers are not
            // advanced, and the state machine is not run.
            if (Guide.IsVisible)
            {
                //Just Copy'em over
                for (int i = 0; i < 4; ++i)
                {
                    m_Inputs[i].PrevState = m_Inputs[i].CurState;
                }
                for (int i = 0; i < 4; ++i)
                {
                    GamePad.SetVibration(m_Inputs[i].Index, 0.0f, 0.0f);
                }

                return;//do not check other stuff while guide is visible
            }

            for (int i = 0; i < 4; ++i)
            {
                // Rumble advances by a fixed 1/60 second no matter how long the frame really took.
                m_Rumbles[i].Update(0.016666668f);
                m_Inputs[i].PrevState = m_Inputs[i].CurState;
                // Reads raw stick values with no dead zone, so small drift reaches TotalStickLeft
                // and the 0.5 threshold in InputHelperDPad.
                m_Inputs[i].CurState = GamePad.GetState(m_Inputs[i].Index, GamePadDeadZone.None);
                if (m_Vibration)
                {
                    GamePad.SetVibration(m_Inputs[i].Index, m_Rumbles[i].Left.Value, m_Rumbles[i].Right.Value);
                }
                else
                {
                    GamePad.SetVibration(m_Inputs[i].Index, 0.0f, 0.0f);
                }
            }

            // Runs after the pads are read so that, once the keyboard is active, its keys replace
            // the buttons and D-pad just read for slot 3.
            this.UpdateKeyboard();

            InputManagerState oldState = this.m_State;
            //if masterError then if connected then back to normal
            switch (this.m_State)
            {
                case InputManagerState.MasterSetup://just waiting for Master to join, anyone can initiate 
                    {
                        // The loop stops at the first match, so if several pads press Start in the
                        // same frame the lowest index becomes master.
                        for (int i = 0; i < 4; ++i)
                        {
                            GamePadState State = m_Inputs[i].CurState;
                            if (IsInputConnected(i) && State.IsButtonDown(Buttons.Start))
                            {
                                //Master is the first one to press Start
                                m_MasterInput = i;

                                m_State = InputManagerState.Setup;
                                m_Inputs[i].Active = true;
                                // The remap was cleared by Reset, so here it becomes [master] and
                                // the master is always game player 0.
                                m_ActiveTeamRemap.Remove(i);
                                m_ActiveTeamRemap.Add(i);
                                ActivateSlot(i);

                                Debug.GetInstance().AddText("IM: Setup: MasterIndex = " + m_MasterInput.ToString());

                                GameStateStack.GetInstance().TriggerCustomEvent("InputActivated");
                                break;
                            }
                        }
                    }
                    break;
                case InputManagerState.Setup://everyone can join
                    {
                        for (int i = 0; i < 4; ++i)
                        {
                            GamePadState State = m_Inputs[i].CurState;
                            if (!m_Inputs[i].Active && IsInputConnected(i) && State.IsButtonDown(Buttons.Start))
                            {
                                //turn it on
                                m_Inputs[i].Active = true;
                                m_ActiveTeamRemap.Remove(i);
                                m_ActiveTeamRemap.Add(i);
                                Debug.GetInstance().AddText("IM: Activate Index = " + i.ToString());
                            }
                            // A non-master that drops out is removed from the team. If the master
                            // drops out, it stays in the remap and the manager waits in SetupError
                            // until it comes back.
                            if (m_Inputs[i].Active && !IsInputConnected(i))
                            {
                                //turn it off if not master
                                if (i == m_MasterInput)
                                {
                                    m_State = InputManagerState.SetupError;
                                    Debug.GetInstance().AddText("IM: SetupError: MasterIndex = " + m_MasterInput.ToString());
                                }
                                else
                                {
                                    m_Inputs[i].Active = false;
                                    m_ActiveTeamRemap.Remove(i);
                                    Debug.GetInstance().AddText("IM: Deactivate Index = " + i.ToString());
                                }
                            }
                        }
                    }
                    break;
                case InputManagerState.SetupError:
                    {
                        // Only the master can recover this state, and it has to be connected and
                        // press Start.
                        GamePadState State = m_Inputs[m_MasterInput].CurState;
                        if (IsInputConnected(m_MasterInput) && State.IsButtonDown(Buttons.Start))
                        {
                            m_State = InputManagerState.Setup;
                            Debug.GetInstance().AddText("IM: Setup: Recover");
                        }
                    }
                    break;
                case InputManagerState.InSession:
                    {
                        //check consistency of in-session
                        //if inconsistent then InputManagerState::InSessionError
                        for (int i = 0; i < m_ActiveTeamRemap.Count; ++i)
                        {
                            // Any pad in the team that is no longer connected sends the session
                            // into InSessionError. Joining is not possible in this state.
                            if (!IsInputConnected(m_ActiveTeamRemap[i]))
                            {
                                m_State = InputManagerState.InSessionError;
                                Debug.GetInstance().AddText("IM: InSessionError: Index = " + i.ToString());
                            }
                        }
                    }
                    break;
                case InputManagerState.InSessionError:
                    {
                        //if consistent then InputManagerState::InSession

                        bool Consistent = true;
                        // Resumes only when every pad in the team is connected again. No button
                        // press is needed.
                        for (int i = 0; i < m_ActiveTeamRemap.Count; ++i)
                        {
                            if (!IsInputConnected(m_ActiveTeamRemap[i]))
                            {
                                Consistent = false;
                            }
                        }

                        if (Consistent)
                        {
                            m_State = InputManagerState.InSession;
                            Debug.GetInstance().AddText("IM: InSession: Resumed");
                        }
                    }
                    break;
            }
            // Cleared every frame, so it stays true only for the single Update in which an error
            // state was entered.
            m_TriggerError = false;
            if (oldState != m_State)
            {
                if ((m_State == InputManagerState.SetupError) || (m_State == InputManagerState.InSessionError))
                {
                    m_TriggerError = true;
                }
            }
        }

        void ActivateSlot(int index)
        {
            PlayerProfile pp = PlayerProfileManager.GetInstance().Profile(index);
            pp.SetActive(true);
        }
        /// <summary>
        /// Acts as a virtual pad in slot 3. Space is Start and turns the keyboard on for good until
        /// Reset. Arrow keys are the D-pad, A or Enter is A, and Y, B and X map to the same face
        /// buttons.
        /// </summary>
        void UpdateKeyboard()
        {

            KeyboardState cur = Keyboard.GetState();
            int index = 3;//only keyboard for 4th slot
            Buttons Press = 0;
            ButtonState StickLeftUp = ButtonState.Released;
            ButtonState StickLeftDown = ButtonState.Released;
            ButtonState StickLeftLeft = ButtonState.Released;
            ButtonState StickLeftRight = ButtonState.Released;


            // Before the first Space press the method returns early and leaves slot 3 as the real
            // fourth pad. The Space press that activates the keyboard also counts as Start on that
            // same frame.
            if (cur.IsKeyDown(Keys.Space))
            {
                m_KeyboardActive = true;
                Press |= Buttons.Start;
            }

            if (!this.m_KeyboardActive)
            {
                return;
            }

            if (cur.IsKeyDown(Keys.Up))
            {
                StickLeftUp = ButtonState.Pressed;
            }
            if (cur.IsKeyDown(Keys.Down))
            {
                StickLeftDown = ButtonState.Pressed;
            }
            if (cur.IsKeyDown(Keys.Left))
            {
                StickLeftLeft = ButtonState.Pressed;
            }
            if (cur.IsKeyDown(Keys.Right))
            {
                StickLeftRight = ButtonState.Pressed;
            }

            if (cur.IsKeyDown(Keys.A) || cur.IsKeyDown(Keys.Enter))
            {
                Press |= Buttons.A;
            }
            if (cur.IsKeyDown(Keys.Y))
            {
                Press |= Buttons.Y;
            }
            if (cur.IsKeyDown(Keys.B))
            {
                Press |= Buttons.B;
            }
            if (cur.IsKeyDown(Keys.X))
            {
                Press |= Buttons.X;
            }

            // Builds a fresh state, keeping that pad's sticks and triggers but replacing all its
            // buttons and D-pad. Keys map to D-pad buttons rather than stick values, so
            // InputHelperDPad sees them through JustPressed.
            m_Inputs[index].CurState = new GamePadState(//There is no setter for the private data!
                m_Inputs[index].CurState.ThumbSticks,
                m_Inputs[index].CurState.Triggers,
                new GamePadButtons(Press),
                new GamePadDPad(StickLeftUp, StickLeftDown, StickLeftLeft, StickLeftRight));//changed to buttons - not sticks
        }
    }
    /// <summary>
    /// Press flags (m_Up…) and held flags (…Held) are only ever set to true here. Nothing in this
    /// class clears them after construction, so they stay set until the owner resets them.
    /// </summary>
    public class InputHelperDPad
    {
        public bool m_Up;
        public bool m_Down;
        public bool m_Left;
        public bool m_Right;
        public bool m_UpHeld;
        public bool m_DownHeld;
        public bool m_LeftHeld;
        public bool m_RightHeld;

        public InputHelperDPad()
        {
            m_Up = false;
            m_Down = false;
            m_Left = false;
            m_Right = false;
        }

        /// <summary>
        /// Projects the left stick onto the direction given by a D-pad button. Any other button
        /// leaves the direction at zero, so it can never pass the threshold.
        /// </summary>
        private bool PressedAnalog(InputPlayer state, Buttons but, ref bool Held)
        {
            Vector2 StickDir = new Vector2(0.0f, 0.0f);
            switch (but)
            {
                case Buttons.DPadUp:
                    StickDir = new Vector2(0.0f, 1.0f);
                    break;
                case Buttons.DPadDown:
                    StickDir = new Vector2(0.0f, -1.0f);
                    break;
                case Buttons.DPadLeft:
                    StickDir = new Vector2(-1.0f, 0.0f);
                    break;
                case Buttons.DPadRight:
                    StickDir = new Vector2(1.0f, 0.0f);
                    break;
            }

            // Example for up: stick (0.3, 0.8) projects to 0.8, and previous stick (0, 0.2)
            // projects to 0.2.
            float PrevProjection = Vector2.Dot(state.PrevState.ThumbSticks.Left, StickDir);

            float CurProjection = Vector2.Dot(state.CurState.ThumbSticks.Left, StickDir);
            float Threshold = 0.5f;

            if (CurProjection > Threshold)
            {
                Held = true;
            }

            // In that example 0.8 > 0.5 and 0.2 < 0.5, so a press is reported. A previous
            // projection of exactly 0.5 is not below the threshold, so it gives no press.
            if ((CurProjection > Threshold) && (PrevProjection < Threshold))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A direction counts as pressed on a D-pad up→down edge or on the stick crossing 0.5 in
        /// that direction.
        /// </summary>
        public void Update(InputPlayer state)
        {
            if (state.JustPressed(Buttons.DPadUp))
            {
                m_Up = true;
            }
            if (state.JustPressed(Buttons.DPadDown))
            {
                m_Down = true;
            }
            if (state.JustPressed(Buttons.DPadLeft))
            {
                m_Left = true;
            }
            if (state.JustPressed(Buttons.DPadRight))
            {
                m_Right = true;
            }

            if (PressedAnalog(state, Buttons.DPadUp, ref m_UpHeld))
            {
                m_Up = true;
            }
            if (PressedAnalog(state, Buttons.DPadDown, ref m_DownHeld))
            {
                m_Down = true;
            }

            if (PressedAnalog(state, Buttons.DPadLeft, ref m_LeftHeld))
            {
                m_Left = true;
            }
            if (PressedAnalog(state, Buttons.DPadRight, ref m_RightHeld))
            {
                m_Right = true;
            }

            // Held is set by a D-pad button that is down, or, inside PressedAnalog, by the stick
            // being past the threshold.
            if (state.CurState.IsButtonDown(Buttons.DPadUp))
            {
                m_UpHeld = true;
            }
            if (state.CurState.IsButtonDown(Buttons.DPadDown))
            {
                m_DownHeld = true;
            }
            if (state.CurState.IsButtonDown(Buttons.DPadLeft))
            {
                m_LeftHeld = true;
            }
            if (state.CurState.IsButtonDown(Buttons.DPadRight))
            {
                m_RightHeld = true;
            }
        }
    }

}
