/*
 * Holds audio, accessibility and vibration settings, sets their defaults in Reset, and copies them
 * to and from a property node tree.
 */
namespace blindgirl.Game
{
	public class GameProfileData
	{
		public float	MusicVolume;
		public float	SfxVolume;
		public int		CompetenceLevel;
		public int		ColorBlind;
		public bool		Vibration;


		public GameProfileData()
		{
			Reset();
		}

		public void Reset()
		{
			MusicVolume = 0.5f;
			SfxVolume = 0.5f;
			ColorBlind = 1;
			Vibration = true;
			CompetenceLevel = 1;
		}

		/// <summary>
		/// ColorBlind is written under the key "ColorBlindBoy", so Load has to look up that same
		/// name.
		/// </summary>
		public void Save(LorvoTec.PropertyNode Parent)
		{
			Parent.AddFloatChild("SfxVolume", SfxVolume);
			Parent.AddFloatChild("MusicVolume", MusicVolume);
			Parent.AddIntChild("ColorBlindBoy", ColorBlind);
			Parent.AddBoolChild("Vibration", Vibration);
		}

		/// <summary>
		/// A value is replaced only when its child node exists, so any missing child keeps the
		/// current value, such as a Reset default.
		/// </summary>
		public void Load(LorvoTec.PropertyNode Parent)
		{
			LorvoTec.PropertyNode Child = Parent.FindChildByName("SfxVolume");

			if (Child != null)
			{
				SfxVolume = Child.GetFloat();
			}

			Child = Parent.FindChildByName("MusicVolume");

			if (Child != null)
			{
				MusicVolume = Child.GetFloat();
			}


			Child = Parent.FindChildByName("ColorBlindBoy");

			if (Child != null)
			{
				ColorBlind = Child.GetInt();
			}

			Child = Parent.FindChildByName("Vibration");

			if (Child != null)
			{
				Vibration = Child.GetBool();
			}
		}
	}
}
