using System.ComponentModel;

namespace GARSALIA.Core
{
	/// <summary>
	/// An upper tolerance only; a value above Upper is out of tolerance.
	/// </summary>
	public interface IHighTolerance
	{
		double Upper { get; }
	}

	/// <summary>
	/// A tolerance band from Lower to Upper; each side counts only when its Use flag is set.
	/// </summary>
	public interface IToleranceDeviation : IHighTolerance
	{
		double Lower { get; }
		bool UseUpper { get; }
		bool UseLower { get; }
	}

	public interface ISetHighTolerance : IHighTolerance
	{
		new double Upper { get; set; }
	}

	public interface ISetToleranceDeviation : IToleranceDeviation, ISetHighTolerance, INotifyPropertyChanged
	{
		new double Upper { get; set; }
		new double Lower { get; set; }
		new bool UseUpper { get; set; }
		new bool UseLower { get; set; }
	}

	public interface IToleranceProvider<out T>
	{
		T GetTolerance();
	}

	public interface ISetToleranceProvider
	{
		ISetHighTolerance GetTolerance();
	}
}
