/*
 * Enumerations naming the kinds of room exit, entity definition and decal used by the wave room
 * code.
 */
using LorvoTec;

namespace waveroom {
  public enum WaveRoomExitType {
    Link,
    Begin,
    Begin2,
    DoomRoom,
    End
  }

  public enum WaveEntityDefType {
    Icon,
    LevelTrigger,
    Decal,
    BreakableWall,

    Beast,
    Bot
  }

  public enum DecalType {
    WaveIlluminated,
    WaveSensitive,
    AlwaysOn
  }
}
