/*
 * Plays an AudioGroup when any of its triggers fires and its optional condition holds. Start
 * initializes every trigger before subscribing to it, Update advances each trigger by the frame's
 * delta time, and OnDestroy disposes them. There are two kinds of trigger: a timer that fires at
 * random intervals, and a collider trigger that fires on enter or exit. Both report through the
 * base class's OnActivated event.
 */
using System;
using System.Linq;
using ModestTree;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace AudioSystem.Environment
{
    public class EnvironmentSound : SerializedMonoBehaviour
    {
        public Trigger[] triggers;
        public Condition condition;
        public AudioGroup audioGroup;

        void Start()
        {
            for (int i = 0; i < triggers.Length; i++)
            {
                triggers[i].Init();
            }

            triggers.ForEach(t => t.OnActivated += Trigger_OnActivated);
        }

        private void Trigger_OnActivated()
        {
            // A null condition means the group always plays.
            if (condition == null || condition.IsValid())
                audioGroup.Play();
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; it sets up one
        /// trigger suited to this GameObject.
        /// </summary>
        private void Reset()
        {
            triggers = new Trigger[1];

            var col = GetComponent<Collider>();
            if (col != null)
                triggers[0] = new ColliderTrigger() {collider = col};
            else
                triggers[0] = new TimeTrigger();
        }

        private void Update()
        {
            for (int i = 0; i < triggers.Length; i++)
                triggers[i].Update(Time.deltaTime);
        }

        private void OnDestroy()
        {
            for (int i = 0; i < triggers.Length; i++)
            {
                triggers[i].Dispose();
            }
        }
    }

    [Serializable]
    public abstract class Trigger
    {
        public event Action OnActivated;

        public virtual void Init()
        {
        }

        public virtual void Update(float deltaTime)
        {
        }

        public virtual void Dispose()
        {
        }

        public void InvokeTrigger() => OnActivated?.Invoke();
    }

    public class TimeTrigger : Trigger
    {
        [MinValue(0.0)] public float min;
        [MinValue(0.0)] public float max;

        [ReadOnly, DisableInEditorMode, ShowInInspector]
        private float timer;

        public override void Init()
        {
            timer = GetNext();
        }

        public override void Update(float deltaTime)
        {
            // With min 2 and max 5, the timer starts somewhere in that range, drops by each
            // frame's delta and fires once it reaches 0. Any overshoot below 0 is discarded when
            // the next interval is drawn. If max is 0, the trigger fires every frame.
            timer -= deltaTime;

            if (timer <= 0)
            {
                InvokeTrigger();
                timer = GetNext();
            }
        }

        public float GetNext() => UnityEngine.Random.Range(min, max);
    }

    public class ColliderTrigger : Trigger
    {
        public enum Mode
        {
            Enter,
            Exit
        }

        [ValidateInput(nameof(ValidateCollider), "Campo collider precisa estar preenchido e precisa estar marcado como trigger")]
        public Collider collider;

        public Mode mode;

        private UniRx.CompositeDisposable disposable;

        public override void Init()
        {
            // The disposable exists only after Init, so Dispose has to come after it.
            disposable = new UniRx.CompositeDisposable();

            var enter = collider.OnTriggerEnterAsObservable().Select(_ => Mode.Enter);
            var exit = collider.OnTriggerExitAsObservable().Select(_ => Mode.Exit);

            // Enter and exit events are tagged with their mode and merged; HandleTrigger fires
            // only for the configured mode.
            UniRx.Observable.Merge(enter, exit)
                .Subscribe(activatedMode => HandleTrigger(activatedMode))
                .AddTo(disposable);
        }

        public override void Dispose()
        {
            disposable.Dispose();
        }


        public void HandleTrigger(Mode activatedMode)
        {
            if (mode == activatedMode)
                InvokeTrigger();
        }

        private bool ValidateCollider(Collider col) => col != null && col.isTrigger;
    }
}
