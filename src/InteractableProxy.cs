/*
 * Forwards interaction, icon display, state queries and the interaction event to targetObject, so
 * that another object can stand in for it.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public sealed class InteractableProxy : Interactable
{
    [SerializeField] Interactable targetObject;

    public override event Action OnPlayerInteract
    {
        add    => targetObject.OnPlayerInteract += value;
        remove => targetObject.OnPlayerInteract -= value;
    }

    public override bool canJoinTile => targetObject.canJoinTile;
    public override bool alreadyInteracted => targetObject.alreadyInteracted;

    public override void ShowInteractIcon(bool state) => targetObject.ShowInteractIcon(state);

    public override IObservable<Unit> InteractObservable() => targetObject.InteractObservable();
    
    public override void EmitInteractionEvent() => targetObject.EmitInteractionEvent();
    
    
    /// <summary>
    /// Both overrides are empty and skip the base calls, so the proxy stores and restores no turn
    /// data of its own.
    /// </summary>
    protected override void OnRewindTurn(Hashtable hashtable)
    {
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
    }
}
