/*
 * A door that opens once. Interaction hides its shine, marks the door open, plays the opening
 * sound and tweens it to targetAngle on Y over one second after a 0.2 second delay. It completes
 * at once, without waiting for the tween. Open state and rotation are saved per turn, so a rewind
 * can close it again.
 */
using System;
using System.Collections;
using AudioSystem;
using DG.Tweening;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using Zenject;

public class Door : Interactable
{
    [SerializeField] GameObject interactinIcon;
    [SerializeField] Transform doorTransform;
    [SerializeField] Collider trigger;
    [SerializeField] GameObject brilho;
    [SerializeField] float targetAngle;
    bool isOpen;
    Tween openTween;

    AudioManager audioSystem;

    public override bool canJoinTile    => true;
    /// <summary>
    /// Interaction state is the open flag, so a rewound door counts as not yet used.
    /// </summary>
    public override bool alreadyInteracted => isOpen;

    void Awake()
    {
        // Done in Awake, so the icon is hidden before any Start runs.
        ShowInteractIcon(false);
    }

    [Inject]
    public void Constructor(AudioManager audioSystem)
    {
        this.audioSystem = audioSystem;
    }

    protected override void Start()
    {
        base.Start();

        // Checks isOpen once per frame and hides the icon the first time it turns true; First then
        // ends the subscription.
        this.ObserveEveryValueChanged(o => o.isOpen)
            .First(isOpen => isOpen)
            .Subscribe(_ => interactinIcon.SetActive(false))
            .AddTo(this);
    }

    [Button, DisableInEditorMode]
    void OpenDoor()
    {
        // Stops both the editor button and interaction from opening the door twice.
        if (isOpen) return;

        isOpen = true;
        audioSystem.PlayGroup("abrindo porta");

        openTween = doorTransform
            .DORotate(new Vector3(0, targetAngle), 1)
            .SetDelay(.2f);
    }

    public override IObservable<Unit> InteractObservable()
    {
        if (isOpen) return Observable.ReturnUnit();

        
        return Observable.Create<Unit>(observer =>
        {
            if (brilho) brilho.SetActive(false);

            OpenDoor();
            // Raises the inherited interaction event for listeners.
            EmitInteractionEvent();
            return Observable.ReturnUnit().Subscribe(observer);
        });
    }

    public override void ShowInteractIcon(bool state)
    {
        // An open door never shows its icon.
        if (!isOpen)
            interactinIcon.SetActive(state);
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["isOpen"] = isOpen;
        hashtable["rot"] = doorTransform.rotation;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        isOpen = (bool)hashtable["isOpen"];
        // A running open tween is stopped, so it cannot turn the door on after the rewind.
        openTween?.Kill();
        doorTransform.rotation = (Quaternion)hashtable["rot"];
    }

}
