namespace Melradex.Racing
{
	/// <summary>
	/// The game's save: race settings, the paint of each car model and the unlocked cars, as three
	/// buffers of one Storage file.
	/// </summary>
	public static class SaveLoad
	{
		public const string FileName = "settings.sav";

		/// <summary>
		/// The current values, in saved order; Load reads the save into buffers of the same sizes.
		/// </summary>
		static byte[][] CurrentData
		{
			get { return new byte[][] { RaceLogic.Instance.SaveDataSettings, RaceLogic.Instance.SaveDataPaintCustoms, Progression.Instance.SaveData }; }
		}

		public static void Save()
		{
			Storage.Save(CurrentData, FileName);
		}

		/// <summary>
		/// Restores the saved values; without a save the defaults stay.
		/// </summary>
		public static void Load()
		{
			byte[][] buffers = CurrentData;
			if (!Storage.Load(buffers, FileName))
				return;
			RaceLogic.Instance.ResetWithLoadData(buffers[0], buffers[1]);
			Progression.Instance.ResetWithLoadData(buffers[2]);
		}
	}
}
