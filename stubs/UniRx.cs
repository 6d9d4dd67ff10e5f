// Shim: UniRx (not served by NuGet) under the names that the scripts use, handed on to the
// System.Reactive package.
using System;
using System.Reactive.Linq;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public class Subject<T> : IObserver<T>, IObservable<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => subject.OnNext(value);
        public void OnError(Exception error) => subject.OnError(error);
        public void OnCompleted() => subject.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public static class ObservableExtensions
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Observable.Where(source, predicate);

        /// <summary>Does not block: the first value, when it comes.</summary>
        public static IObservable<T> First<T>(this IObservable<T> source) => source.FirstAsync();

        /// <summary>Disposes the subscription when the component is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            component.disposables.Add(disposable);
            return disposable;
        }
    }
}
