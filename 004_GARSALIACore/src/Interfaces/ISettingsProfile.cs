namespace GARSALIA.Core.Interfaces
{
	/// <summary>
	/// A set of settings that can be reset to its factory defaults, take over the values of another
	/// profile of its kind, or take the active profile of its kind from a repository.
	/// </summary>
	public interface ISettingsProfile
	{
		ISettingsProfile FactoryDefaults { get; }
		void Apply(ISettingsProfile value);
		void ApplyActiveProfileFromRepository(ISettingsRepository repository);
		bool IsProfileEqual(ISettingsProfile value);
	}

	/// <summary>
	/// Where the program keeps the profiles; it hands out the one in use for each kind.
	/// </summary>
	public interface ISettingsRepository
	{
		T GetActiveProfile<T>() where T : class, ISettingsProfile;
	}
}
