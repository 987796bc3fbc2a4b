/*
 * A collectible brick. The first interaction hides its geometry, adds one to the player's brick
 * count and plays the UI collection animation, and later interactions complete at once. The
 * geometry's visibility is saved per turn, so a rewind can show it again.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Zenject;


public class Brick : Interactable
{
    [FormerlySerializedAs("hud"), SerializeField] GameObject interactionIcon;
    [SerializeField] Transform brickTransform;
    [SerializeField] bool autoRotate = true;

    public override bool canJoinTile => true;

    protected override void Start()
    {
        base.Start();
        ShowInteractIcon(false);
    }

    void FixedUpdate()
    {
        // Spins about the world Y axis at 30 degrees per second. Inside FixedUpdate,
        // Time.deltaTime gives the fixed step.
        if (autoRotate)
            if (brickTransform != null) brickTransform.eulerAngles += Vector3.up * Time.deltaTime * 30;
    }
    

    public override IObservable<Unit> InteractObservable()
    {
        // Checked when the observable is built, while the flag itself is set only on subscription.
        if (alreadyInteracted) return Observable.ReturnUnit();

        return Observable.Create<Unit>(observer =>
        {
            alreadyInteracted = true;
            brickTransform.gameObject.SetActive(false);

            // Both lookups search the scene on each collection and expect a Player and an InGameUI
            // to exist.
            FindObjectOfType<Player>().brickCount++;
            FindObjectOfType<InGameUI>().PlayBrickCollectedAnimation();
            
            return Observable.ReturnUnit().Subscribe(observer);
        });
    }

    public override void ShowInteractIcon(bool state)
    {
        if (interactionIcon)
            interactionIcon.SetActive(!alreadyInteracted && state);
    }


    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        // Only geometry visibility is stored here. The player's brick count is not part of this
        // data.
        hashtable["geometry"] = brickTransform.gameObject.activeSelf;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        var geometryState = (bool)hashtable["geometry"];
        brickTransform.gameObject.SetActive(geometryState);
    }
}
