/*
 * Turns an IColorizer's StopsChanged and ColorChanged events into Rx observables that carry only
 * the EventArgs. The handler is attached when a subscription starts and detached when that
 * subscription is disposed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;

namespace GARSALIA.Core
{
    public static class ColorizerExtensions
    {
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed.")]
        public static IObservable<EventArgs> ObserveStopValueChanges(this IColorizer c)
        {
            return Observable.FromEvent<EventHandler, EventArgs>
            (
                handler => (_, e) => handler(e),
                h => c.StopsChanged += h,
                h => c.StopsChanged -= h
            );
        }

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed.")]
        public static IObservable<EventArgs> ObserveStopColorChanges(this IColorizer c)
        {
            return Observable.FromEvent<EventHandler, EventArgs>
            (
                handler => (_, e) => handler.Invoke(e),
                h => c.ColorChanged += h,
                h => c.ColorChanged -= h
            );
        }
    }
}
