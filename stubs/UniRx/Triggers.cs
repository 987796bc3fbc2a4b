// Stand-in for UniRx (UniRx.Triggers): engine messages as streams, through small trigger components handing on to System.Reactive subjects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    /// <summary>
    /// Turns engine messages into streams: each extension finds or adds the matching trigger
    /// component on the GameObject. That component makes its subject only when a stream is first
    /// asked for, feeds it from the Update, trigger or pointer message, and completes it on
    /// destroy. ObservableDestroyTrigger disposes what it holds when the object is destroyed, or at
    /// once if something is added after that.
    /// </summary>
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
            => Trigger<ObservableUpdateTrigger>(component).Updates;

        public static IObservable<Collider> OnTriggerEnterAsObservable(this Component component)
            => Trigger<ObservableTriggerTrigger>(component).Enters;

        public static IObservable<Collider> OnTriggerExitAsObservable(this Component component)
            => Trigger<ObservableTriggerTrigger>(component).Exits;

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component)
            => Trigger<ObservablePointerTrigger>(component).Downs;

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
            => Trigger<ObservablePointerTrigger>(component).Ups;

        static T Trigger<T>(Component component) where T : Component
        {
            var trigger = component.GetComponent<T>();
            if (trigger == null) trigger = component.gameObject.AddComponent<T>();
            return trigger;
        }

        // Subjects are made on first use (a cloned trigger starts without any) and completed on destruction.
        internal static Subject<T> Make<T>(ref Subject<T> subject) => subject ?? (subject = new Subject<T>());
    }

    internal sealed class ObservableUpdateTrigger : MonoBehaviour
    {
        Subject<Unit> updates;

        public IObservable<Unit> Updates => ObservableTriggerExtensions.Make(ref updates);

        void Update() => updates?.OnNext(Unit.Default);

        void OnDestroy() => updates?.OnCompleted();
    }

    internal sealed class ObservableTriggerTrigger : MonoBehaviour
    {
        Subject<Collider> enters, exits;

        public IObservable<Collider> Enters => ObservableTriggerExtensions.Make(ref enters);
        public IObservable<Collider> Exits => ObservableTriggerExtensions.Make(ref exits);

        void OnTriggerEnter(Collider other) => enters?.OnNext(other);

        void OnTriggerExit(Collider other) => exits?.OnNext(other);

        void OnDestroy()
        {
            enters?.OnCompleted();
            exits?.OnCompleted();
        }
    }

    internal sealed class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        Subject<PointerEventData> downs, ups;

        public IObservable<PointerEventData> Downs => ObservableTriggerExtensions.Make(ref downs);
        public IObservable<PointerEventData> Ups => ObservableTriggerExtensions.Make(ref ups);

        public void OnPointerDown(PointerEventData eventData) => downs?.OnNext(eventData);

        public void OnPointerUp(PointerEventData eventData) => ups?.OnNext(eventData);

        void OnDestroy()
        {
            downs?.OnCompleted();
            ups?.OnCompleted();
        }
    }

    /// <summary>Holds what AddTo tied to this GameObject and disposes it when the object is destroyed.</summary>
    internal sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        List<IDisposable> held;
        bool released;

        public void Add(IDisposable disposable)
        {
            if (released) disposable.Dispose();
            else (held ?? (held = new List<IDisposable>())).Add(disposable);
        }

        void OnDestroy()
        {
            released = true;
            var all = held;
            held = null;
            if (all != null) foreach (var d in all) d.Dispose();
        }
    }
}
