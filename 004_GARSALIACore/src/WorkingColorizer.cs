/*
 * Exposes the color stops of either a dynamic colorizer or the fixed settings, chosen by
 * Settings.CreationMethod. It subscribes to creation-mode changes and to stop-value changes from
 * both sources, and recomputes the stops on each. Stops is replaced, and StopsChanged raised, only
 * when the new stops differ by Equals. Color changes raise ColorChanged without recomputing. Both
 * kinds of change increment RevisionLevel so listeners can detect any update.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

namespace GARSALIA.Core
{
	public class WorkingColorizer : IColorizer
	{
		private IDisposable _onStopValueChanged;
		private IDisposable _onCreationModeChanged;
		private IDisposable _onStopColorChanged;

		public IColorizer DynamicColorizer { get; }
		public WorkingColorizerSettings Settings { get; }
		public IHaveColorStops Stops { get; private set; }
		public int RevisionLevel { get; private set; }

		public WorkingColorizer(IColorizer dynamicColorizer, WorkingColorizerSettings settings)
		{
			DynamicColorizer = dynamicColorizer;
			Settings = settings;

			// Subscribing first and then computing makes the initial stops part of the first
			// revision; handlers attached later miss that first StopsChanged.
			SubscribeToChanges();
			UpdateStops();
		}

		public WorkingColorizer(WorkingColorizerSettings settings)
			: this(new DynamicColorizer(settings.DynamicColorizerSettings), settings)
		{
		}

		private void SubscribeToChanges()
		{
			var creationModeChanges = Observable.Where(Settings.ObservePropertyChanged(), s => s.EventArgs.PropertyName == nameof(WorkingColorizerSettings.CreationMethod));
			_onCreationModeChanged = creationModeChanges.Subscribe(_ => OnCreationModeChanged());

			var dynamicValuesChanges = DynamicColorizer.ObserveStopValueChanges();
			var fixedValuesChanges = Settings.FixedColorizerSettings.ObserveStopValueChanges();
			// Changes from the inactive source also trigger a recompute, but UpdateStops raises
			// nothing if the active stops compare equal.
			var allValuesChanges = Observable.Merge(dynamicValuesChanges, fixedValuesChanges);
			_onStopValueChanged = allValuesChanges.Subscribe(_ => UpdateStops());

			var dynamicColorChanges = DynamicColorizer.ObserveStopColorChanges();
			var fixedColorChanges = Settings.FixedColorizerSettings.ObserveStopColorChanges();
			var allColorChanges = Observable.Merge(dynamicColorChanges, fixedColorChanges);
			_onStopColorChanged = allColorChanges.Subscribe(_ => OnColorChanged());
		}

		private void OnCreationModeChanged()
		{
			UpdateStops();
		}

		private void UpdateStops()
		{
			var colorizer = GetActiveColorizer();
			var newStops = colorizer.GetStops();
			var stopsChanged = !Equals(Stops, newStops);
			if (stopsChanged)
			{
				Stops = newStops;
				OnStopsChanged();
			}
		}

		private IColorizer GetActiveColorizer()
		{
			// A creation method other than Dynamic or Fixed throws ArgumentOutOfRangeException,
			// including during construction.
			return Settings.CreationMethod switch
			{
				StopCreationMethod.Dynamic => DynamicColorizer,
				StopCreationMethod.Fixed => Settings.FixedColorizerSettings,
				_ => throw new ArgumentOutOfRangeException()
			};
		}

		public IHaveColorStops GetStops() => Stops;

		public event EventHandler ColorChanged;
		private void OnColorChanged()
		{
			RevisionLevel++;
			// The plain EventHandler carries PropertyChangedEventArgs naming RevisionLevel, so
			// handlers can treat it as a property change.
			ColorChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(RevisionLevel)));
		}

		public event EventHandler StopsChanged;
		private void OnStopsChanged()
		{
			RevisionLevel++;
			StopsChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(RevisionLevel)));
		}

		public void Dispose()
		{
			_onStopValueChanged.Dispose();
			_onStopColorChanged.Dispose();
			_onCreationModeChanged.Dispose();
			// Both colorizers are disposed here, including one passed into the constructor, so
			// this object owns them.
			DynamicColorizer.Dispose();
			Settings.FixedColorizerSettings.Dispose();
		}
	}
}
