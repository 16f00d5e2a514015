namespace GameStaticData
{
	/// <summary>
	/// Static data values the client reads without a master data record at hand.
	/// </summary>
	public static class MDStaticData
	{
		/// <summary>
		/// The loot contingent a boss camp starts with (MDBase.BossLootContingent).
		/// </summary>
		public static double BossLootContingent
		{
			get { return MDMain.Instance.Base.BossLootContingent; }
		}
	}
}
