using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace GARSALIA.Core
{
    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// The PropertyChanged events of the source as a stream; subscribing attaches the handler,
        /// disposing the subscription detaches it.
        /// </summary>
        public static IObservable<EventPattern<PropertyChangedEventArgs>> ObservePropertyChanged(this INotifyPropertyChanged source)
        {
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                h => source.PropertyChanged += h,
                h => source.PropertyChanged -= h);
        }

        /// <summary>
        /// The PropertyChanged events of every item, merged into one stream.
        /// </summary>
        public static IObservable<EventPattern<PropertyChangedEventArgs>> ObserveAnyPropertyChanged<T>(this IEnumerable<T> sources)
            where T : INotifyPropertyChanged
        {
            return sources.Select(s => s.ObservePropertyChanged()).Merge();
        }
    }
}
