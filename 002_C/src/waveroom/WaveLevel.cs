/*
 * Keeps a level's rooms, and the links that join an exit in one room to an exit in another, and
 * answers lookups over them by room ID and exit tile coordinates. Every query is a linear scan in
 * list order, so the first matching room or link wins. Links are added by AddLink and pruned by
 * ValidateLinks and DisconnectLink. Load rebuilds both lists from a PropertyNode tree laid out the
 * way Save writes it.
 */
using System;
using System.Collections.Generic;

using LorvoTec;

namespace waveroom {
  public class WaveLevel {
    private List<WaveRoom> m_Rooms;
    private List<WaveRoomLink> m_RoomLinks;
    /// <summary>
    /// Starts at 1, and in this class it is only restored by Load and written by Save.
    /// </summary>
    protected int m_NextRoomID;

    public WaveLevel() {
      WaveRoomTile.Construct();

      m_Rooms = new List<WaveRoom>();
      m_RoomLinks = new List<WaveRoomLink>();

      m_NextRoomID = 1;
    }

    /// <summary>
    /// Returns the first room, in list order, that has an exit of type Begin, or of type Begin2
    /// when P2 is set; if there is none, both the room and Start are null.
    /// </summary>
    public WaveRoom GetStartPoint(out WaveRoomExit Start, bool P2 = false) {
      WaveRoomExitType Type = WaveRoomExitType.Begin;

      if (P2)
        Type = WaveRoomExitType.Begin2;

      foreach (WaveRoom Room in m_Rooms) {
        foreach (WaveRoomExit Exit in Room.Exits) {
          if (Exit.Type == Type) {
            Start = Exit;
            return Room;
          }
        }
      }

      Start = null;
      return null;
    }
    public void GenerateProceduralEntityDefs() {
      foreach (WaveRoom Room in m_Rooms)
        Room.GenerateProceduralEntityDefs();
    }

    public List<WaveRoom> Rooms { get { return m_Rooms; } }
    public List<WaveRoomLink> RoomLinks { get { return m_RoomLinks; } }

    public WaveRoom GetRoomByID(int ID) {
      foreach (WaveRoom Room in m_Rooms) {
        if (Room.ID == ID)
          return Room;
      }

      return null;
    }
    public bool HasLinkTo(int RoomID, int X, int Y) {
      foreach (WaveRoomLink Link in m_RoomLinks) {
        if (Link.IsToExit(RoomID, X, Y))
          return true;
      }
      return false;
    }
    public bool HasLinkFrom(int RoomID, int X, int Y) {
      foreach (WaveRoomLink Link in m_RoomLinks) {
        if (Link.IsFromExit(RoomID, X, Y))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Stops at the first link that touches the exit. It returns true if the exit is that link's
    /// From end, and otherwise true only when the link is not one-way, so an earlier one-way link
    /// ending here hides any later link that starts here.
    /// </summary>
    public bool HasRealLinkFrom(int RoomID, int X, int Y) {
      foreach (WaveRoomLink Link in m_RoomLinks) {
        if (Link.IsFromExit(RoomID, X, Y))
          return true;
        else if (Link.IsToExit(RoomID, X, Y))
          return !Link.IsOneWay();
      }

      return false;
    }
    /// <summary>
    /// Despite the name, this matches the exit at either end of a link and returns the first such
    /// link.
    /// </summary>
    public WaveRoomLink GetLinkFrom(int RoomID, int X, int Y) {
      foreach (WaveRoomLink Link in m_RoomLinks) {
        if (Link.IsFromExit(RoomID, X, Y))
          return Link;
        if (Link.IsToExit(RoomID, X, Y))
          return Link;
      }

      return null;
    }
    /// <summary>
    /// For a paired link, it finds the link at the paired exit, looking it up under the first
    /// link's From room ID, and returns whichever end of that link lies in this room; in every
    /// other case Exit0 comes back unchanged.
    /// </summary>
    public WaveRoomExit GetPairedExit(WaveRoom room, WaveRoomExit Exit0) {
      WaveRoomLink Link = GetLinkFrom(room.ID, Exit0.X, Exit0.Y);

      if (Link != null) {
        if (Link.IsPaired()) {
          WaveRoomExit Exit1 = Link.PairedExit;
          WaveRoomLink OtherLink = GetLinkFrom(Link.From.ID, Exit1.X, Exit1.Y);

          if (OtherLink != null) {
            if (OtherLink.From.ID == room.ID)
              return OtherLink.FromExit;
            if (OtherLink.To.ID == room.ID)
              return OtherLink.ToExit;
          }
        }
      }

      return Exit0;
    }
    /// <summary>
    /// Appends without checking for duplicates; GetRoomByID returns null for an unknown ID, and
    /// that null is passed on to the link as is.
    /// </summary>
    public void AddLink(int FromID, int FromX, int FromY, int ToID, int ToX, int ToY) {
      WaveRoomLink Link = new WaveRoomLink();

      Link.SetFrom(GetRoomByID(FromID), FromX, FromY);
      Link.SetTo(GetRoomByID(ToID), ToX, ToY);

      m_RoomLinks.Add(Link);
    }
    /// <summary>
    /// Removes links whose rooms are no longer in the room list or whose exits those rooms reject.
    /// </summary>
    public void ValidateLinks() {
      int i = 0, Count = m_RoomLinks.Count;

      while (i < Count) {
        bool Valid = true;

        if (GetRoomByID(m_RoomLinks[i].From.ID) == null)
          Valid = false;
        if (GetRoomByID(m_RoomLinks[i].To.ID) == null)
          Valid = false;

        if (Valid) {
          if (!m_RoomLinks[i].From.IsValidExit(m_RoomLinks[i].FromExit))
            Valid = false;
          if (!m_RoomLinks[i].To.IsValidExit(m_RoomLinks[i].ToExit))
            Valid = false;
        }

        if (!Valid) {
          // Decrementing i and Count makes the ++i below revisit this index, which now holds the
          // next link. For example, with three links and index 1 removed, old index 2 is checked
          // at index 1 and the loop ends at Count 2.
          m_RoomLinks.RemoveAt(i);
          --i;
          --Count;
        }

        ++i;
      }
    }
    /// <summary>
    /// Removes every link with either end at this exit. Before a paired link is removed, the link
    /// at its paired exit, looked up from its From room, is set unpaired.
    /// </summary>
    public void DisconnectLink(int RoomID, int x, int y) {
      int i = 0, Count = m_RoomLinks.Count;

      while (i < Count) {
        bool Remove = false;

        if (m_RoomLinks[i].From.ID == RoomID &&
          m_RoomLinks[i].FromExit.X == x &&
          m_RoomLinks[i].FromExit.Y == y) {
          Remove = true;
        }
        if (m_RoomLinks[i].To.ID == RoomID &&
          m_RoomLinks[i].ToExit.X == x &&
          m_RoomLinks[i].ToExit.Y == y) {
          Remove = true;
        }

        if (Remove) {
          if (m_RoomLinks[i].IsPaired()) {
            WaveRoomExit Exit = m_RoomLinks[i].PairedExit;
            WaveRoomLink PairedLink = GetLinkFrom(m_RoomLinks[i].From.ID, Exit.X, Exit.Y);

            if (PairedLink != null)
              PairedLink.SetPaired(false, 0, 0);
          }

          m_RoomLinks.RemoveAt(i);
          --i;
          --Count;
        }

        ++i;
      }
    }

    public void Load(PropertyNode Root) {
      {
        PropertyNode Node = Root.FindChildByName("NextRoomID");

        // Without this node the current value is kept.
        if (Node != null)
          m_NextRoomID = Node.GetInt();
      }

      {
        m_Rooms.Clear();
        PropertyNode NodeRooms = Root.FindChildByName("Rooms");

        if (NodeRooms != null) {
          foreach (PropertyNode NodeRoom in NodeRooms.Children()) {
            WaveRoom Room = new WaveRoom();

            Room.Load(NodeRoom);
            m_Rooms.Add(Room);
          }
        }
      }
      {
        m_RoomLinks.Clear();
        PropertyNode NodeRoomLinks = Root.FindChildByName("RoomLinks");

        if (NodeRoomLinks != null)
          foreach (PropertyNode NodeRoomLink in NodeRoomLinks.Children()) {
            WaveRoomLink RoomLink = new WaveRoomLink();

            // Links are read after rooms so that the loaded room list can be passed in.
            RoomLink.Load(NodeRoomLink, m_Rooms);
            m_RoomLinks.Add(RoomLink);
          }
      }
    }
    public void Save(PropertyNode Root) {
      // Load finds these nodes by name, but it reads every child of Rooms and RoomLinks whatever
      // that child's name is.
      Root.AddIntChild("NextRoomID", m_NextRoomID);

      {
        PropertyNode Node = new PropertyNode();

        Node.SetName("Rooms");
        Root.AddChild(Node);

        foreach (WaveRoom Room in m_Rooms) {
          PropertyNode NodeRoom = new PropertyNode();

          NodeRoom.SetName("Room");
          Room.Save(NodeRoom);

          Node.AddChild(NodeRoom);
        }
      }
      {
        PropertyNode NodeRoomLinks = new PropertyNode();

        NodeRoomLinks.SetName("RoomLinks");
        Root.AddChild(NodeRoomLinks);

        foreach (WaveRoomLink Link in m_RoomLinks) {
          PropertyNode NodeRoomLink = new PropertyNode();

          NodeRoomLink.SetName("Link");
          Link.Save(NodeRoomLink);

          NodeRoomLinks.AddChild(NodeRoomLink);
        }
      }
    }
  }
}
