/*
 * Holds one score entry and converts it to and from two forms. Encode and Decode use a
 * semicolon-separated text line built in a StringFormat. Write and Read use a network packet, with
 * fields written and read in the same order. Decode, Write and Read each catch any exception, log
 * its message through Trace and the Debug text overlay, and return false instead of throwing. The
 * text form carries IsFriend but the packet form does not, and neither form holds IsLocal.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace LorvoTec
{
    public struct Highscore
    {
        public const int MaxCategory = 6;
        
        public DateTime When;
        public string Gamer;
        public int Category;
        public long Score;
        public string Message;
        public bool IsLocal;
        public int IsFriend;


        /// <summary>
        /// Fields go out in the order Decode reads them: ticks, gamer, score, category, message,
        /// IsFriend. That makes six semicolon-separated fields.
        /// </summary>
        public void Encode(StringFormat format)
        {
            format.Reset();
        
            format.AddFormatLong(When.Ticks, -1);         
            format.AddFormatString(";");                  
            format.AddFormatString(Gamer);                
            format.AddFormatString(";");                  
            format.AddFormatLong(Score, -1);              
            format.AddFormatString(";");                  
            format.AddFormatInt(Category, -1);            
            format.AddFormatString(";");                  
            format.AddFormatString(Message);              
            format.AddFormatString(";");
            format.AddFormatInt(IsFriend, -1);
        }

        public bool Decode(string str)
        {
            try
            {
                if (str == null)
                    return false;

                String[] vals = str.Split(';');
                if (vals.Length < 5)
                    return false;

                When = new DateTime(Int64.Parse(vals[0]));
                Gamer = vals[1];
                Score = Int64.Parse(vals[2]);
                Category = Int32.Parse(vals[3]);
                // Fields from index 4 up to, but not including, the last are joined back together,
                // so a message containing semicolons survives. For example, "a;b" encodes to seven
                // fields, and Length-5 = 2 fields (vals[4] and vals[5]) rejoin as "a;b". With
                // exactly five fields there is no IsFriend, and the fifth field is the message.
                Message = vals.Length == 5 ? vals[4] : String.Join(";", vals, 4, vals.Length - 5);
                if (vals.Length >= 6)
                {
                    // IsFriend is always taken from the last field. With only five fields it keeps
                    // its previous value.
                    IsFriend = Int32.Parse(vals[vals.Length - 1]);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", HighscoreComponent.HostType, e.Message));
                Debug.GetInstance().AddText("HSC.E: " + e.Message);
                return false;
            }
            return true;
        }

        public bool Write(PacketWriter wr)
        {
            try
            {
                // Truncation changes this struct instance itself, not just what is sent. A null
                // Gamer or Message throws on Length here, and the method returns false.
                if (Gamer.Length > 32)
                    Gamer = Gamer.Substring(0, 32);

                if (Message.Length > 128)
                    Message = Message.Substring(0, 128);
            
                // Read must consume these five fields in exactly this order.
                wr.Write(When.Ticks);
                wr.Write(Gamer);
                wr.Write(Score);
                wr.Write(Category);
                wr.Write(Message);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", HighscoreComponent.HostType, e.Message));
                Debug.GetInstance().AddText("HSC.E: " + e.Message);
                return false;
            }
            return true;
        }

        public bool Read(PacketReader rd)
        {
            try
            {
                // Fields are assigned as they are read, so on a failure the fields read before it
                // keep their new values.
                When = new DateTime(rd.ReadInt64());
                Gamer = rd.ReadString();
                Score = rd.ReadInt64();
                Category = rd.ReadInt32();
                Message = rd.ReadString();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", HighscoreComponent.HostType, e.Message));
                Debug.GetInstance().AddText("HSC.E: " + e.Message);
                return false;
            }
            return true;
        }
    }
}
