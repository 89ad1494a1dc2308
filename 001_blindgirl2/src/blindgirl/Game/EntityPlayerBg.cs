/*
 * Drives one playable character, girl or boy as chosen by PlayerType: it reads a gamepad, moves
 * and collides the character, plays step sounds and rumble in time with a sine-based stride, and
 * feeds three wave emitters registered with the world. Update runs UpdatePlayer unless an exit is
 * in progress, then handles the hold-X countdown and the scream sequence, which finally schedules
 * a new room state through the overlay. Each frame the step and song emitter amplitudes are packed
 * into a volume vector and sent to the world's target history and to this player's song context.
 * Draw turns the time that Update accumulated into animation and tail frame positions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LorvoTec;
using LorvoTec.Collision;
using LorvoTec.Reuse;
using blindgirl.GameStates;

namespace blindgirl.Game {
  internal class EntityPlayerBG : EntityPlayer {
    /// <summary>
    /// The song amplitudes at the first and last tag count are equal, so the blend in UpdatePlayer
    /// always gives 10 before it is scaled by song volume.
    /// </summary>
    static float MaxSingAmplitudeStart = 10.0f;
    static float MaxSingAmplitudeEnd = 10.0f;
    /// <summary>
    /// The footstep emitter reaches this peak only at full deflection (F = 1) on a crest of the
    /// stride sine.
    /// </summary>
    static float MaxFootStepAmplitude = 2.0f;

    /// <summary>
    /// 0 for the girl and 1 for the boy; selects the song context.
    /// </summary>
    int m_PlayerIndex;

    private PlayerContext m_Context;

    private PlayerAnimDB m_PlayerAnimDB;

    WaveEmitter m_EmitterSteps;
    WaveEmitter m_EmitterGen;
    WaveEmitter m_EmitterDebug;

    /// <summary>
    /// True only for the frame in which a footstep sound fired; Update clears it at the start of
    /// each frame.
    /// </summary>
    public bool m_StepTrigger;

    float m_CameraHeight;
    float m_WalkSpeed;
    int m_PadIndex;

    LorvoTec.Timer m_StepTimer;
    List<Collision2D> m_CollisionList = new List<Collision2D>();

    LorvoTec.Timer m_IdleTimer;

    LorvoTec.Timer m_ZTimer;
    bool m_MakeZs;

    PlayerAnimState m_AnimState;

    ZEntrySystem m_ZSystem;

    /// <summary>
    /// Input is blocked from spawn until the stick is released (length under 0.2) or turned away
    /// from the direction held on the first frame (dot product under 0.4), so a stick still held on
    /// entry does not walk the character.
    /// </summary>
    bool m_InputCoolDown;
    bool m_InputCoolDownFirst;

    Vector2 m_InputCoolDownVector;

    /// <summary>
    /// Stride phase in radians; its sine times the footstep sounds and drives the step emitter.
    /// </summary>
    float m_TimeAccStep;

    float m_TimeAcc;
    float m_TimeAccDebug;
    float m_TimeAccDebugEm;

    /// <summary>
    /// Time added by Update and used up by Draw, which advances m_FrameFrac and m_TailFrameFrac
    /// with it.
    /// </summary>
    float m_FrameTimeAcc;
    float m_FrameFrac;

    PlayerType m_PlayerType;

    bool m_CommitFinished;
    bool m_ExitMusicStart;

    /// <summary>
    /// Previous sine value and previous change; a step fires where the change turns from positive
    /// to negative, which is once per crest of the stride sine.
    /// </summary>
    float m_OldSetpVal;
    float m_OldSetpDiff;

    /// <summary>
    /// Rises by 0.3·F per second while moving and falls by 0.05 per second every frame.
    /// </summary>
    float m_Tired;

    /// <summary>
    /// 0 when standing, 1 when walking, 2 when running (stick length above 0.7).
    /// </summary>
    int m_MoveState;

    /// <summary>
    /// Facing blend between 0 and 1 that moves toward the side of the last horizontal input at 5
    /// per second, so a full turn takes 0.2 s; it mirrors the sprite, anchors and tails.
    /// </summary>
    float m_Turn;
    float m_TurnDir;

    System.Random m_Random;

    LorvoTec.Timer m_PlayIdleTimer;
    PlayerAnimState m_IdleState;

    /// <summary>
    /// Tail animation position and its frame count, which is the column count of the tail or fringe
    /// sheet.
    /// </summary>
    float m_TailFrameFrac;
    float m_TailFrames;

    /// <summary>
    /// Last normalized movement direction, used for collision rumble and for the eye direction
    /// while moving.
    /// </summary>
    Vector2 m_Direction; 
    
    public static bool Immune = false;

    bool m_TriggerExit;

    LorvoTec.Timer m_SuicideTimer;
    bool m_SuicideCountdown;

    LorvoTec.Timer m_ExitTimer;

    /// <summary>
    /// Whole seconds left on the countdown when the last tick cue played.
    /// </summary>
    int m_LastTickCount;

    /// <summary>
    /// Shared by all instances: once one player triggers the exit, each other instance follows on
    /// its next active Update; the constructor clears it.
    /// </summary>
    static public bool TriggerExitExternal = false;

    BgTail m_TailL;
    BgTail m_TailR;

    /// <summary>
    /// Strides per second: the stride rate in radians per second divided by 2π.
    /// </summary>
    float m_StepPerSec;

    public EntityPlayerBG(PlayerContext context, PlayerType pt) {
      // Clears the shared exit flag, which any earlier instance may have left set.
      TriggerExitExternal = false;

      m_CameraHeight = 35.0f;

      m_InputCoolDownVector = new Vector2(0.0f, 0.0f);

      m_Random = new Random();
      m_Context = context;
      m_PlayerType = pt;

      m_CommitFinished = false;

      // Input starts blocked; UpdatePlayer lifts the block once the stick is released or turned.
      m_InputCoolDown = true;
      m_InputCoolDownFirst = true;

      m_Active = true;
      m_ExitMusicStart = false;

      m_EmitterSteps = new WaveEmitter();
      m_EmitterSteps.Enabled = true;
      m_EmitterSteps.Amplitude = 5.0f;
      m_EmitterSteps.Position = new Vector2(100.0f, 100.0f);
      m_EmitterSteps.Col = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
      m_AnimState = PlayerAnimState.Default;

      m_EmitterGen = new WaveEmitter();
      m_EmitterGen.Enabled = true;
      m_EmitterGen.Amplitude = 1.0f;
      m_EmitterGen.Position = new Vector2(100.0f, 100.0f);
      m_EmitterGen.Col = new Vector4(0.0f, 1.0f, 0.0f, 1.0f);

      m_EmitterDebug = new WaveEmitter();
      m_EmitterDebug.Enabled = true;
      m_EmitterDebug.Amplitude = 1.0f;
      m_EmitterDebug.Position = new Vector2(100.0f, 100.0f);
      m_EmitterDebug.Col = new Vector4(0.0f, 1.0f, 0.0f, 1.0f);

      m_ZSystem = new ZEntrySystem();
      m_ZSystem.SetStaticVel(new Vector2(0f, 0.3f));
      m_ZSystem.SetXNoiseScale(0.01f);
      m_ZSystem.SetDrawType((int)EntityDrawType.Q);
      m_ZTimer = new LorvoTec.Timer(0.1f);
      m_MakeZs = false;

      m_PadIndex = 0;
      m_Position = new Vector2(0.0f, 0.0f);
      m_StepTimer = new LorvoTec.Timer(1.0f);

      m_Velocity = new Vector2(0.0f, 0.0f);
      m_TimeAcc = 0.0f;
      m_TimeAccStep = 0.0f;
      m_FrameTimeAcc = 0.0f;
      m_OldSetpVal = 0.0f;
      m_OldSetpDiff = 0.0f;
      m_TimeAccDebug = 0.0f;
      m_TimeAccDebugEm = 0.0f;
      m_TriggerExit = false;

      m_Tired = 0.0f;
      m_Turn = 0.0f;
      m_TurnDir = -1.0f;

      m_IdleTimer = new LorvoTec.Timer(5.0f);
      m_IdleTime = 0.0f;
      m_SuicideTimer = new LorvoTec.Timer(3.0f);

      m_Direction = new Vector2(0f, 1f);

      m_TailL = new BgTail();
      m_TailR = new BgTail();

      m_FrameFrac = 0.0f;
      LorvoTec.SpriteSheet spriteSheet;
      // Only the column count of the second sheet is kept, and it serves as the tail animation's
      // frame count.
      if (pt == PlayerType.Girl) {
        spriteSheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_map");
        m_PlayerAnimDB = new PlayerAnimDB(spriteSheet, true);
        spriteSheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_left");
      }
      else {
        spriteSheet = TextureManager.GetInstance().Sheet("Textures/boy/boy_map");
        m_PlayerAnimDB = new PlayerAnimDB(spriteSheet, false);
        spriteSheet = TextureManager.GetInstance().Sheet("Textures/boy/boy_fringe");
      }

      m_TailFrames = spriteSheet.WidthCount;
      m_TailFrameFrac = 0.0f;

      m_PlayerIndex = 1;
      if (m_PlayerType == PlayerType.Girl) {
        m_PlayerIndex = 0;
      }
    }

    public void SetPadIndex(int PadIndex) {
      m_PadIndex = PadIndex;
    }
    public override void Reset() {
      base.Reset();
      ResetTails();
    }

    public override void PartialReset() {
      ResetTails();
    }

    /// <summary>
    /// Places each tail at Position plus its side offset, with its second point one unit along
    /// negative Y; the boy's left tail sits at the centre, where its single fringe quad is drawn.
    /// </summary>
    public void ResetTails() {
      Vector2 offset;
      if (m_PlayerType == PlayerType.Girl) {
        offset = Position + new Vector2(0.5f, 0f);
        m_TailL.SetUp(offset, offset + new Vector2(0f, -1f));
      }
      else {
        offset = Position + new Vector2(0f, 0f);
        m_TailL.SetUp(offset, offset + new Vector2(0f, -1f));
      }

      offset = Position + new Vector2(-0.5f, 0f);
      m_TailR.SetUp(offset, offset + new Vector2(0f, -1f));

    }

    /// <summary>
    /// Next(10) returns 0 to 9, so 6 to 9 (40%) plays Idle and 0 to 5 (60%) plays Blink; either
    /// clip lasts one second.
    /// </summary>
    void PlayIdle() {
      m_PlayIdleTimer = new LorvoTec.Timer(1.0f);
      int r = m_Random.Next(10);

      if (r > 5) {
        m_IdleState = PlayerAnimState.Idle;
      }
      else {
        m_IdleState = PlayerAnimState.Blink;
      }
    }

    /// <summary>
    /// The next wait is 4 plus 0 to 9 whole seconds, so idle clips and Z particles start after 4 to
    /// 13 s without input.
    /// </summary>
    void ResetIdleTimer() {
      m_MakeZs = false;
      m_IdleTime = 0.0f;
      m_IdleTimer = new LorvoTec.Timer(4.0f + m_Random.Next(10));
    }

    /// <summary>
    /// The emitters are registered before base.Init; Shutdown unregisters the same three, so the
    /// two calls must pair.
    /// </summary>
    public override void Init(GameWorld World) {
      m_World = World;

      World.RegisterEmitter(m_EmitterSteps);
      World.RegisterEmitter(m_EmitterGen);
      World.RegisterEmitter(m_EmitterDebug);

      base.Init(World);
    }

    public override void Shutdown(GameWorld World) {
      World.UnregisterEmitter(m_EmitterSteps);
      World.UnregisterEmitter(m_EmitterGen);
      World.UnregisterEmitter(m_EmitterDebug);

      m_ZSystem.Shutdown();

      m_World = null;
    }

    void UpdatePlayer(InputPlayer state, float fDeltaTime) {
      m_IdleTime += fDeltaTime;
      m_ZSystem.Update(fDeltaTime);
      // Left stick and D-pad input are summed into one movement axis.
      Vector2 mainAxis = state.CurState.ThumbSticks.Left + state.GetDPadStick();

      if (m_InputCoolDownFirst) {
        m_InputCoolDownVector = mainAxis;
        m_InputCoolDownFirst = false;
      }

      float l = mainAxis.Length();
      float dot = Vector2.Dot(mainAxis, m_InputCoolDownVector);

      // For example, holding the same direction keeps the dot product near 1, so input stays
      // blocked until the stick is let go or turned.
      if (l < 0.2f || dot < 0.4f) {
        m_InputCoolDown = false;
      }

      if (!m_InputActive || m_InputCoolDown) {
        mainAxis = new Vector2(0f, 0f);
      }

      // Kept so that a change of animation state resets the frame position at the end of this
      // method.
      PlayerAnimState oldState = m_AnimState;

      if (GameMain.Inst.Overlay.IsActive()) {
        mainAxis = new Vector2(0f, 0f);
      }

      if (mainAxis.X > 0.1f) {
        m_TurnDir = 1.0f;
      }
      else if (mainAxis.X < -0.1f) {
        m_TurnDir = -1.0f;
      }

      m_Turn += m_TurnDir * fDeltaTime * 5f;
      m_Turn = MathHelper.Clamp(m_Turn, 0f, 1f);

      float len = mainAxis.Length();

      float lowEnd = 0.2f;

      m_EmitterSteps.Amplitude = 0.0f;

      // setp is the sine of the stride phase before this frame's advance, so the crest test below
      // compares the values of consecutive frames.
      float setp = (float)Math.Sin(m_TimeAccStep);
      m_MoveState = 0;
      // By default the animation is the idle state, which is Default unless an idle clip is
      // playing.
      m_AnimState = m_IdleState;

      m_IdleTimer.Update(fDeltaTime);

      // A clip starts only when none is playing; once the clip ends, the idle timer restarts at 5
      // s.
      if (m_IdleTimer.IsFinished()) {
        if (m_IdleState == PlayerAnimState.Default) {
          PlayIdle();
          m_MakeZs = true;
        }
      }

      if (m_MakeZs) {
        m_ZTimer.Update(fDeltaTime);
        // After a first 0.1 s wait, a Z is emitted every 0.8 s at a random X offset in [-1, 1].
        // The Y offset is 1.5 at the centre and falls to 1 at the edges; for example, v = 0.5
        // gives (0.5, 1.25).
        if (m_ZTimer.IsFinished()) {
          m_ZTimer = new LorvoTec.Timer(0.8f);
          float v = (float)m_Random.NextDouble() * 2.0f - 1f;
          Vector2 off = new Vector2(v, 1.0f + (1.0f - Math.Abs(v)) * 0.5f);

          m_ZSystem.AddZEntry(m_Position + off);
        }
      }

      if (m_IdleState != PlayerAnimState.Default) {
        m_PlayIdleTimer.Update(fDeltaTime);
        if (m_PlayIdleTimer.IsFinished()) {
          m_IdleState = PlayerAnimState.Default;
          m_IdleTimer = new LorvoTec.Timer(5.0f);
        }
      }

      // Movement starts only above a stick length of 0.2; starting to move stops any song with a
      // cough.
      if (len > lowEnd) {
        ResetIdleTimer();

        var ctx = m_Context.GetSongContext(m_PlayerIndex);

        if (ctx.IsSinging()) {
          ctx.StopSong();
          AudioManager.GetInstance().PlayFXCue("cough");
        }

        m_Direction = mainAxis;
        if (m_Direction.LengthSquared() > 0.00001f) {
          m_Direction.Normalize();
        }

        m_AnimState = PlayerAnimState.Walk;
        m_MoveState = 1;
        if (len > 0.7f) {
          m_MoveState = 2;
          m_AnimState = PlayerAnimState.Run;
        }




        // Speed is 4 units per second per unit of axis length.
        m_Velocity = mainAxis * 4.0f;

        m_Position += m_Velocity * fDeltaTime;
        m_EmitterSteps.Position = m_Position;
        m_StepTimer.Update(fDeltaTime);

        // F remaps deflection from [0.2, 1] to [0, 1]. For example, len 0.6 gives F = 0.5 and a
        // stride rate of 5 + 20·0.5 = 15 rad/s, which is about 2.39 strides per second.
        float F = (len - lowEnd) / (1.0f - lowEnd);
        float step = 5.0f + 20 * F;

        m_StepPerSec = step / 6.28318f;

        m_TimeAccStep += fDeltaTime * step;

        float nextOldSetpDif = setp - m_OldSetpVal;
        // A crest plays one step sound, with the water variant over pits, and sets the step or
        // wheel volume variable to 50 to 100 according to F.
        if (nextOldSetpDif < 0.0f && m_OldSetpDiff > 0.0f) {
          bool pit = m_World.TestPit(m_Position);

          if (m_PlayerType == PlayerType.Girl) {
            if (pit) {
              AudioManager.GetInstance().PlayFX("WStep");
            }
            else {
              AudioManager.GetInstance().PlayFX("Step");
            }
            AudioManager.GetInstance().SetVariable("StepVolume", (0.5f + 0.5f * F) * 100.0f);
          }
          else {
            if (pit) {
              AudioManager.GetInstance().PlayFX("wheel");
              AudioManager.GetInstance().PlayFX("wheel_water");
            }
            else {
              AudioManager.GetInstance().PlayFX("wheel");
            }
            
            AudioManager.GetInstance().SetVariable("WheelVolume", (0.5f + 0.5f * F) * 100.0f);
          }

          m_StepTrigger = true;

          // Left motor rumble runs from 0.05 at minimum deflection to 0.15 at full deflection.
          InputManager.GetInstance().RumbleHub(m_PadIndex).Left.AddRumble(0.05f+F*0.1f);
        }
        m_Tired += F * 0.3f * fDeltaTime;

        m_OldSetpVal = setp;
        m_OldSetpDiff = nextOldSetpDif;

        m_EmitterSteps.Enabled = true;
        // The amplitude follows the sine, so it is negative for half of each stride; for example,
        // F = 1 at a crest gives 2.
        m_EmitterSteps.Amplitude = MaxFootStepAmplitude * F * F * setp;
      }

      m_Tired -= fDeltaTime * 0.05f;

      
     
      // World collision
      Circle2D circleCollider = new Circle2D(m_Position, 1.0f);
      // Each contact pushes the radius-1 circle out along its normal by its depth, in list order.
      // Right motor rumble scales with how directly the player walked into the surface and is 0
      // when moving along it or away from it.
      m_CollisionList.Clear();

      m_World.CollisionWorld.Collide(circleCollider, this, m_CollisionList);

      foreach (Collision2D collision in m_CollisionList) {
        m_Position += collision.Normal * collision.Depth;

        float o = -Vector2.Dot(collision.Normal, m_Direction);
        if (o < 0.0f) {
          o = 0.0f;
        }

        InputManager.GetInstance().RumbleHub(m_PadIndex).Right.AddRumble(0.5f*o);
      
      }
      
      // Draw indicators
      {
        m_EmitterDebug.Enabled = false;
     
        m_TimeAccDebugEm += fDeltaTime;
        float hb = (float)Math.Sin(m_TimeAccDebugEm * 30.0f);

        m_EmitterDebug.Position = m_Position + new Vector2(0.0f, -0.1f);
        m_EmitterDebug.Amplitude = hb * 2;

        if (!m_EmitterDebug.Enabled) {
          m_TimeAccDebugEm = 0.0f;
        }
      }
      
      {
        // The song emitter is switched off each frame and is enabled again below only while song
        // volume exceeds 0.02.
        m_EmitterGen.Enabled = false;
        // A starts a song only when the character stood still this frame (m_MoveState 0).
        if (state.JustPressed(Buttons.A) && m_InputActive) {
          ResetIdleTimer();
          if(m_MoveState == 0) {
            m_Context.GetSongContext(m_PlayerIndex).StartSong();
          }
        }
      }

      // Singing overrides the animation and keeps the idle timer from expiring.
      if (m_Context.GetSongContext(m_PlayerIndex).IsSinging()) {
        m_AnimState = PlayerAnimState.Sing;
        ResetIdleTimer();
      }

      {
        float vol = m_Context.GetSongContext(m_PlayerIndex).Volume();
        { 
          
          if (vol > 0.02f) {
            m_EmitterGen.Position = m_Position + new Vector2(0.0f, 0.1f);
            m_TimeAcc += fDeltaTime;
            float sin = (float)Math.Sin(m_TimeAcc * 30.0f);

            // f blends the start and end amplitudes by tag progress, and volume then scales the
            // result; for example, vol 0.5 gives a peak of 5.
            int max = m_Context.GetSongContext(m_PlayerIndex).GetCountTagMax();
            int count = m_Context.GetSongContext(m_PlayerIndex).GetCountTag();
            float f = (float)count / (float)max;
            float ampl = MaxSingAmplitudeStart * (1.0f - f) + f * MaxSingAmplitudeEnd;
            ampl *= vol;

            m_EmitterGen.Amplitude = sin * ampl;
            m_EmitterGen.Enabled = true;
          } else {
            m_TimeAcc = 0.0f;
          }
          if(m_AnimState!=oldState) {
            m_FrameFrac = 0.0f;
          }
        }
      }
    }

    /// <summary>
    /// Runs once per instance. It zooms the camera out, stops and disables singing, plays the
    /// scream, and sets the shared flag; the 5 s exit timer then drives the scream sequence in
    /// Update.
    /// </summary>
    void TriggerExit() {
      if (!m_TriggerExit) {
        m_TriggerExit = true;
        TriggerExitExternal = true;
        m_ExitTimer = new LorvoTec.Timer(5.0f);
        m_World.CameraOffsetState.SetZoomOut(5f);
        m_Context.GetSongContext(m_PlayerIndex).StopSong();

        GameMain.Inst.PlayerContext.SetSongEnabled(false);

        m_MoveState = 0;
        AudioManager.GetInstance().PlayFX("scream_girl");
      }
    }

    public override void Update(float fDeltaTime) {
      if (!m_Active) {
        return;
      }

      // vol.X carries the step emitter amplitude and vol.Y the song or scream amplitude; Z and W
      // stay 0.
      Vector4 vol = new Vector4(0f, 0f, 0f, 0f);
      m_StepTrigger = false;

      LorvoTec.InputPlayer state = InputManager.GetInstance().PadState(m_PadIndex);

      if (!m_TriggerExit) {
        UpdatePlayer(state, fDeltaTime);
        if (m_EmitterSteps.Enabled) {
          vol.X = m_EmitterSteps.Amplitude;
        }
      }

      if (TriggerExitExternal) {
        TriggerExit();
      }

      // Suicide
      {
        m_SuicideCountdown = false;
        // Holding X outside the hub counts down the 3 s timer. A tick cue plays whenever the
        // truncated seconds left change, with Pitch (3 − seconds)·10, so ticks at 2, 1 and 0 give
        // 10, 20 and 30. Reaching zero triggers the exit, and releasing X restarts the timer.
        if (!m_TriggerExit && state.CurState.IsButtonDown(Buttons.X) && !m_Context.InHub()) {
          ResetIdleTimer();
          m_SuicideCountdown = true;
          m_SuicideTimer.Update(fDeltaTime);

          int tickCount = (int)m_SuicideTimer.TimeLeft();

          if (m_LastTickCount != tickCount) {
            m_LastTickCount = tickCount;
            Cue c = LorvoTec.AudioManager.GetInstance().PlayFXCue("SuicideTimer");
            c.SetVariable("Pitch", (3-tickCount)*10);
          }

          if (m_SuicideTimer.IsFinished()) {
            TriggerExit();
          }
        }
        else {
          m_SuicideTimer = new LorvoTec.Timer(3.0f);
          m_LastTickCount = 3;
        }
      }

      // Exit
      {
        // For the first 2 s the emitter pulses blue at the start amplitude; after 5 s, or on a
        // fresh X press, the exit is committed.
        if (m_TriggerExit) {
          m_AnimState = PlayerAnimState.Scream;
          m_EmitterGen.Position = m_Position + new Vector2(0.0f, 0.5f);

          if (m_ExitTimer.TimeElapsed() < 2.0f) {
            m_TimeAccDebug += fDeltaTime;
            float hb = (float)Math.Sin(m_TimeAccDebug * 30.0f);
            float ampl = MaxSingAmplitudeStart;

            m_EmitterGen.Amplitude = hb * ampl;
            m_EmitterGen.Enabled = true;
            m_EmitterGen.Col = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
          }

          m_ExitTimer.Update(fDeltaTime);
          if (m_ExitTimer.Progress() > 0.7f && !m_ExitMusicStart) {
            m_ExitMusicStart = true;
          }

          if (m_ExitTimer.IsFinished() || state.JustPressed(Buttons.X)) {
            CommitExit();
          }
        }
      }

      if (m_EmitterGen.Enabled) {
        vol.Y = m_EmitterGen.Amplitude;
      }

      // Target history slot 0 belongs to the girl and slot 1 to the boy.
      int hubID = 0;
      if (m_PlayerType == PlayerType.Boy) {
        hubID = 1;
      }

      m_World.TargetHistory.AddTargetHistory(hubID, m_Position, vol);

      m_Context.GetSongContext(m_PlayerIndex).Update(fDeltaTime, m_Position, vol);

      // Consumed by the next Draw to advance the animation.
      m_FrameTimeAcc += fDeltaTime;
      UpdateTails(fDeltaTime);
      base.Update(fDeltaTime);
    }

    /// <summary>
    /// Anchors are body-relative offsets scaled by 1.5. Their X is multiplied by (m_Turn − 0.5)·2,
    /// which runs from −1 to 1, so the anchors mirror as the character turns; for example, m_Turn
    /// 0.25 halves and flips X.
    /// </summary>
    void UpdateTails(float fTime) {
      Vector2 anch = new Vector2(0.453125f, 0.609375f) * 1.5f;
      Vector2 anch2 = new Vector2(-0.6875f, 0.0f) * 1.5f;

      if (m_PlayerType == PlayerType.Boy) {
        anch = new Vector2(-0.0f, 0.015625f) * 1.5f;
      }

      Vector2 an = Position + anch * new Vector2((m_Turn - 0.5f) * 2f, 1f);
      m_TailL.Anchor = an;
      m_TailL.Update(fTime);
      an = Position + anch2 * new Vector2((m_Turn - 0.5f) * 2f, 1f);
      m_TailR.Anchor = an;
      m_TailR.Update(fTime);
    }

    /// <summary>
    /// Runs once. Unless the room is restarting, it clears the next-level choice, then asks the
    /// overlay to push a new room state with a restart or level-exit transition.
    /// </summary>
    void CommitExit() {
      if (!m_CommitFinished) {
        m_CommitFinished = true;

        if(!GameStateRoom.RestartRoom) { 
          GameStateRoom.NextLevel = null;
        }

        GameStateStackRequest req = new GameStateStackRequest();
        req.State = new GameStates.GameStateRoom();
        req.Action = GameStateAction.Push;
        GameMain.Inst.Overlay.ScheduleState(req, GameStateRoom.RestartRoom?HudOverlayState.RoomRestart : HudOverlayState.LevelExit);
      }
    }

    public override void Draw(EntityDraw sink) {
      if (!m_Active) {
        return;
      }

      // The Zs are drawn before the bloom check, so they appear whatever sink.Bloom is.
      m_ZSystem.Draw(sink, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));

      if (m_InputActive) {
        float c = 1.0f;
        {
          // During the exit the sprite fades out in the normal pass and in the bloom pass over 2 s
          // (elapsed·0.5, clamped); for example, at 1 s alpha is 0.5 in both. Outside the exit,
          // the bloom pass draws nothing more.
          if (m_TriggerExit) {
            float start = m_ExitTimer.TimeElapsed();
            start *= 0.5f;
            start = MathHelper.Clamp(start, 0.0f, 1.0f);

            if (!sink.Bloom) {
              c = 1.0f - start;
            } else {
              c = start;
            }
          } else {
            if(sink.Bloom) {
              return;
            }
          }
        }
        int bucket = (int)EntityDrawType.GirlAnim;
        int sheet = 0;
        if (m_PlayerType == PlayerType.Boy) {
          bucket = (int)EntityDrawType.BoyAnim;
          sheet = 1;
        }

        EntityDraw2DBucket buck = sink.GetBucket(bucket);
        buck.UseLocalMatrix = true;
        // The rotation runs from π at m_Turn 0 to none at m_Turn 1, mirroring the standing sprite.
        Matrix a = Matrix.CreateRotationZ((1f - m_Turn) * 3.14159f);
        buck.LocalMatrix = a;

        PlayerAnimDBState animState = m_PlayerAnimDB.State(m_AnimState);
        float frameS = animState.FramesPerSecond;

        // Walk and run play in step with the stride, for example at 2.39 strides per second times
        // a quarter of the clip rate.
        if (m_AnimState == PlayerAnimState.Run || m_AnimState == PlayerAnimState.Walk) {
          frameS = m_StepPerSec * animState.FramesPerSecond * 0.25f;
        }

        m_FrameFrac += m_FrameTimeAcc * frameS;
        m_TailFrameFrac += m_FrameTimeAcc * 10f;
        m_FrameTimeAcc = 0.0f;

        // Wraps the frame position back into the clip, so the animation loops.
        while (m_FrameFrac > animState.FrameCount) {
          m_FrameFrac -= animState.FrameCount;
        }

        while (m_TailFrameFrac > m_TailFrames) {
          m_TailFrameFrac -= m_TailFrames;
        }

        // The sheet frame is the state's row start plus the looped frame.
        int frame = (int)m_FrameFrac;
        frame += animState.RowFrame;

        Color col = new Color(new Vector4(1.0f, 1.0f, 1.0f, c));
        Vector2 eyedir = new Vector2(0f, 1f);

        bool drawTails = true;
        // While moving, the eyes follow the perpendicular of the movement direction, the bucket
        // rotation is dropped and the tails are hidden.
        if (m_MoveState > 0) {
          eyedir = MatrixHelp.Left2D(m_Direction);
          buck.LocalMatrix = Matrix.Identity;
          buck.UseLocalMatrix = false;

          drawTails = false;
        }

        sink.AddEntity(sheet, frame, m_Position, eyedir, 1.5f, col);

        if (drawTails) {
          a = Matrix.CreateRotationZ((m_Turn) * 3.14159f);
          buck = sink.GetBucket((int)EntityDrawType.GirlTailL);
          buck.UseLocalMatrix = true;
          buck.LocalMatrix = a;

          buck = sink.GetBucket((int)EntityDrawType.GirlTailR);
          buck.UseLocalMatrix = true;
          buck.LocalMatrix = a;

          Vector2 anl = -m_TailL.Direction;
          Vector2 anr = -m_TailR.Direction;

          // tailFlip is 1 at m_Turn 0 and −1 at m_Turn 1, mirroring each tail's X direction.
          float tailFlip = 1.0f - m_Turn * 2f;

          if (m_PlayerType == PlayerType.Girl) {
            anl.X *= tailFlip;
            anr.X *= tailFlip;

            sink.AddBucketQuad(m_TailL.Anchor, anl, 1.5f, (int)EntityDrawType.GirlTailL, col, (int)m_TailFrameFrac);
            sink.AddBucketQuad(m_TailR.Anchor, anr, 1.5f, (int)EntityDrawType.GirlTailR, col, (int)m_TailFrameFrac);
          }
          else {
            a = Matrix.CreateRotationZ((1f - m_Turn) * 3.14159f);
            buck = sink.GetBucket((int)EntityDrawType.BoyFringe);
            buck.UseLocalMatrix = true;
            buck.LocalMatrix = a;
            anl.X *= tailFlip*-1f;

            sink.AddBucketQuad(m_TailL.Anchor, anl, 1.5f, (int)EntityDrawType.BoyFringe, col, (int)m_TailFrameFrac);

          }
        }
      } else {
        sink.AddBucketQuad(Position, new Vector2(0.0f, 1.0f), 2.0f, (int)EntityDrawType.TheY, new Color(new Vector4(0.5f, 0.5f, 0f, 1f)));
      }

      // Sweeps the pie direction one full turn over the 3 s countdown, starting at (0, −1); for
      // example, progress 0.25 gives about (1, 0).
      if (m_SuicideCountdown) {
        float progress = m_SuicideTimer.Progress();

        float dx = (float)Math.Sin(progress * 2.0f * 3.14f);
        float dy = (float)Math.Cos(progress * 2.0f * 3.14f);

        Vector2 dir = new Vector2(dx, -dy);
        sink.SetPieDirection(dir);
        sink.AddBucketQuad(Position, new Vector2(0.0f, 1.0f), 2.5f, (int)EntityDrawType.TimeToScream, Color.Blue);
      }

       

      base.Draw(sink);
    }

    public float CameraHeight {
      get { return m_CameraHeight; }
    }


  }
}
