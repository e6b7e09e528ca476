using System;

using GARSALIA.Logging;
using GARSALIA.Optimization;

namespace GARSALIA.Core.Interfaces
{
	/// <summary>
	/// SettingsProfiles - Names and Guids for stock variations of settings.
	/// </summary>
	public static class SettingsProfiles
	{
		public static Guid RoleId(SettingsProfileRole role)
		{
			// Every new enum member needs a case here, or the fallback arm throws at construction
			// time.
			return role switch
			{
				SettingsProfileRole.FactoryDefault => new Guid("08f521a0-672d-4e70-bc84-6be6445b68a6"),
				SettingsProfileRole.Detailed => new Guid("edb89e5c-b586-4248-b45f-e563e4944792"),
				SettingsProfileRole.FastAndSmooth => new Guid("99ee72aa-9c94-48f6-ac8f-3bd3de24a612"),
				SettingsProfileRole.Minimal => new Guid("140d4c88-f087-4ecf-bc2f-b6271a4d9c72"),
				SettingsProfileRole.UserDefined => Guid.NewGuid(),
				_ => throw new NotImplementedException("SettingsProfileRole " + role + " was added to the enum values, but a corresponding GUID was not added to the RoleIds.")
			};
		}
	}

	/// <summary>
	/// SettingsProfile - Base class for settings profiles.
	/// </summary>
	[Blur("SettingsProfile", 0)]
	public abstract class SettingsProfile<TSettingsType> : ISettingsProfile, IBlurSerializable
		where TSettingsType : class, ISettingsProfile
	{
		private Guid _id;
		private SettingsProfileRole _profileRole;

		/// <summary>
		/// Main constructor - Uses BlurSerializer.
		/// </summary>
		protected SettingsProfile(BlurSerializer s)
		{
			// A negative saved schema means no base data was stored, leaving Id empty and role
			// UserDefined.
			if (s.GetSavedSchema<SettingsProfile<TSettingsType>>(this) < 0) return;

			// Read order must mirror Serialize: id bytes first, then the role as an int.
			_id = new Guid(s.ReadArray<byte>());
			_profileRole = (SettingsProfileRole)s.ReadInt();
		}

		/// <summary>
		/// Unique ID of a profile.
		/// </summary>
		public Guid Id => _id;

		// Tells us what class of profile this guy was built from.
		// Mostly used to make search/filters easier
		public SettingsProfileRole ProfileRole
		{
			get => _profileRole;
			// Setting the role also replaces the id, so stock roles get their fixed Guid and
			// UserDefined gets a fresh random one on every assignment.
			protected set
			{
				_profileRole = value;
				_id = SettingsProfiles.RoleId(value);
			}
		}

		/// <summary>
		/// List of stock values that should never be removed or renamed (ensuring TryFind never fails).
		/// </summary>
		public abstract System.Collections.Generic.IReadOnlyList<ISettingsProfile> FactoryDefaults { get; }

		/// <summary>
		/// Create a SettingsProfile of a stock type (just for reference data in repository).
		/// </summary>
		protected SettingsProfile() : this(SettingsProfileRole.FactoryDefault)
		{
		}

		/// <summary>
		/// Default constructor - sets UUID to either standard values, or a random one.
		/// </summary>
		/// <param name="role">Role of Settings Profile</param>
		protected SettingsProfile(SettingsProfileRole role)
		{
			// Goes through the property setter so the id is derived from the role.
			ProfileRole = role;
		}

		protected SettingsProfile(TSettingsType other)
		{
			// Copies role and id directly, bypassing the setter, so a copy keeps the source's id
			// even for UserDefined.
			this.Apply(other);
		}

		/// <summary>
		/// Serialization method.
		/// </summary>
		/// <param name="s"></param>
		public virtual void Serialize(BlurSerializer s)
		{
			s.Write(_id.ToByteArray());
			s.Write(_profileRole);
		}

		/// <summary>
		/// Apply the values from a compatible external object (raw non-reference copy)
		/// </summary>
		/// <param name="settings"></param>
		public virtual void Apply(ISettingsProfile settings)
		{
			// WARNING! MUST only be overridden to add new values, or Repository changes between calls will change values!
			_profileRole = settings.ProfileRole;
			// Id is copied verbatim rather than re-derived, so applying a profile makes this
			// object share its identity.
			_id = settings.Id;
		}

		/// <summary>
		/// Create Edit Profile from existing - Always copies and calls profile "UserDefined"
		/// </summary>
		/// <returns>Copy of current object, with ProfileRole set to UserDefined.</returns>
		public ISettingsProfile CreateCopyForEdit()
		{
			// Assigning UserDefined afterwards gives the copy a new random id, separating it from
			// the stock profile.
			var setting = this.MakeCopy();
			setting.ProfileRole = SettingsProfileRole.UserDefined;
			return setting;
		}

		/// <summary>
		/// Apply the settings form the named active profile in the repository to this object.
		/// </summary>
		/// <param name="repository">Repository to retrieve profile from.</param>
		public void ApplyActiveProfileFromRepository(ISettingsRepository repository)
		{
			// A null repository leaves current values untouched instead of throwing.
			if (repository is null) return;

			this.Apply(repository.GetActiveProfile<TSettingsType>());
		}

		public abstract bool IsProfileEqual(ISettingsProfile value);
	}
}
