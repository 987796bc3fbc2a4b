/*
 * Makes a box the player can push: interacting turns the player toward the box and hands control
 * to the player's box-moving observable. BeginDrag and EndDrag toggle the dragging flag, which
 * Update reads to keep the push sound going. The turn hooks save and restore the box position, so
 * a rewind puts it back.
 */
using System;
using System.Collections;
using AudioSystem;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;


[RequireComponent(typeof(BoxCollider))]
public class BoxDraggable : Interactable
{
    [FormerlySerializedAs("intercationIcon")]
    public GameObject interactionIcon;
    Player player;

    public AudioGroup moveBoxAudio { get; private set; }
    public bool isDragging { get; private set; }
    public override bool canJoinTile => false;
    public override bool alreadyInteracted => false;


    [Inject]
    public void Constructor(AudioManager audioSystem, Player player)
    {
        this.player = player;
        // Update checks the group for null before using it.
        moveBoxAudio = audioSystem.GetAudioGroup("empurrar caixa");
    }

    protected override void Start()
    {
        base.Start();
        HideInteractionIcon();
    }

    protected override void Reset()
    {
        base.Reset();
        GetComponent<BoxCollider>().size = Vector3.one * 0.8f;
    }

    /// <summary>
    /// Nothing runs until subscription. The observer is passed straight through, so the result
    /// completes or errors when the player's box-move observable does.
    /// </summary>
    public override IObservable<Unit> InteractObservable()
    {
        return Observable.Create<Unit>(observer =>
        {
            player.LookAtAnimated(transform.position, 0.3f);
            return player.MoveBoxObservable(this).Subscribe(observer);
        });
    }

    public override void ShowInteractIcon(bool state)
    {
        interactionIcon.SetActive(state);
    }
    public void HideInteractionIcon()
    {
        ShowInteractIcon(false);
    }

    public void BeginDrag()
    {
        print("begin drag");
        isDragging = true;
    }

    void Update()
    {
        if (isDragging)
        {
            // Restarts the clip whenever it finishes, so the sound loops while the drag lasts.
            // EndDrag does not stop it, so the last play runs out.
            if (moveBoxAudio != null && !moveBoxAudio.isPlaying)
            {
                print("play");
                moveBoxAudio.Play();
            }
        }
    }

    public void EndDrag()
    {
        print("end drag");
        isDragging = false;
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        // Only position is recorded here. Rotation and the dragging flag are not part of this turn
        // data.
        hashtable["pos"] = transform.position;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        transform.position = (Vector3)hashtable["pos"];
    }
}
