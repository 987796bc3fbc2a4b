/*
 * Base for objects the player can interact with. It exposes player interaction both as a C# event
 * and as a UniRx observable over that event. It also saves whether the interaction already
 * happened into each turn's rewind data and reads it back on rewind.
 */
using System;
using System.Collections;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

public abstract class Interactable : Entity, IInteractable
{
    public virtual bool canJoinTile { get; protected set; }

    public virtual event Action OnPlayerInteract;
    [ShowInInspector][ReadOnly]
    public virtual bool alreadyInteracted { get; protected set; }

    public virtual IObservable<Unit> OnPlayerInteractAsObservable()
    {
        return Observable.FromEvent(e => OnPlayerInteract += e, e => OnPlayerInteract -= e);
    }
    
    public virtual void EmitInteractionEvent()
    {
        OnPlayerInteract?.Invoke();
    }

    public abstract void ShowInteractIcon(bool state);
    public abstract IObservable<Unit> InteractObservable();

    protected override void Reset()
    {
        base.Reset();
        var col = GetComponent<BoxCollider>();

        if (col != null)
            col.size = Vector3.one * 0.8f;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        
        // Expects the entry that OnStoreTurnData wrote for the same turn; unboxing throws if the
        // key is missing.
        alreadyInteracted = (bool)hashtable["already interacted"];
        ShowInteractIcon(false);
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        
        hashtable["already interacted"] = alreadyInteracted;
    }
}
