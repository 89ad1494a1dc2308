/*
 * Maps each player animation state to one row of a shared sprite sheet, recording its first frame
 * index, frame count and playback rate. The constructor registers all seven states up front by
 * looking up each strip's name in the sheet. State then returns the matching record by linear
 * search.
 */
using System.Collections.Generic;
using LorvoTec;

namespace blindgirl.Game
{
    public class PlayerAnimDBState
    {
        public PlayerAnimState State;
        public int RowFrame;
        public int FrameCount;
        public float FramesPerSecond;
        
        public PlayerAnimDBState( PlayerAnimState st, int r, int frames, float fps )
        {
            State = st;
            RowFrame = r;
            FrameCount = frames;
            FramesPerSecond = fps;
        }
    }
    
    public class PlayerAnimDB
    {
        public PlayerAnimDB( SpriteSheet sheet )
        {
            m_Sheet = sheet;
            Pitch = m_Sheet.WidthCount;

            AddState(PlayerAnimState.Default, "Textures\\blindgirl\\blindgirl_default_.tga", 10.0f);
            AddState(PlayerAnimState.Idle, "Textures\\blindgirl\\blindgirl_idle_.tga", 10.0f);
            AddState(PlayerAnimState.Blink, "Textures\\blindgirl\\blindgirl_blink_.tga", 10.0f);
            AddState(PlayerAnimState.Walk, "Textures\\blindgirl\\blindgirl_walk_.tga", 20.0f);
            AddState(PlayerAnimState.Run, "Textures\\blindgirl\\blindgirl_run_.tga", 22.0f);
            AddState(PlayerAnimState.Sing, "Textures\\blindgirl\\blindgirl_sing_.tga", 10.0f);
            AddState(PlayerAnimState.Scream, "Textures\\blindgirl\\blindgirl_scream_.tga", 10.0f);

        }

        private void AddState( PlayerAnimState state, string tex_name, float fps )
        {
            int rowindex = m_Sheet.GetIndex(tex_name);
            // RowFrame is the flat index of the row's first cell. With a sheet 8 cells wide, row 3
            // starts at frame 24.
            m_List.Add(new PlayerAnimDBState(state, rowindex * Pitch, m_Sheet.RowItemCount(rowindex), fps ) );
        }

        public PlayerAnimDBState State( PlayerAnimState stateid )
        {
            foreach (PlayerAnimDBState state in m_List)
            {
                if (state.State == stateid)
                {
                    return state;
                }
            }
            // Returns null for a state that was never registered. If a state is registered twice,
            // the first one added wins.
            return null;
        }

        private SpriteSheet m_Sheet;
        List<PlayerAnimDBState> m_List = new List<PlayerAnimDBState>();

        public int Pitch;

    }
}
