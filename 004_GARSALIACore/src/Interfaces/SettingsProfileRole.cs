namespace GARSALIA.Core.Interfaces
{
	/// <summary>
	/// SettingsProfileEnum - List of standard settings profiles that are important to define in API.
	/// </summary>
	public enum SettingsProfileRole
	{
		/// <summary>
		/// UserDefined is 0, so an uninitialised role reads as UserDefined.
		/// </summary>
		UserDefined = 0,
		FactoryDefault,
		FastAndSmooth,
		Detailed,
		Minimal
	}
}
