/*
 * Pickup that gives the player the pistol once. Injection marks it used when the saved inventory
 * already has the pistol, and Start then hides the graphics. Interacting grants the pistol and 3
 * bullets, flies a display prefab to the pistol button, and then plays the configured dialog
 * lines. Turn storing and rewinding save and restore whether it was taken and whether the graphics
 * are shown.
 */
using System;
using System.Collections;

using UniRx;

using UnityEngine;
using Zenject;

public class CollectPistolTrigger : Interactable {

    [Multiline]
    [SerializeField] private string[] dialogs;
    [Space]
    [SerializeField] private GameObject pistolGraphics;
    [SerializeField] private GameObject interactionIcon;
    [SerializeField] private GameObject dummyPistolPrefab;
    
    public override bool canJoinTile => true;

    [Inject]
    public void Constructor(Inventory inventory) {
        // Runs at injection, before Start, so Start can already hide the graphics for a pistol
        // picked up earlier.
        this.alreadyInteracted = inventory.gotPistol;
    }

    protected override void Start() {
        base.Start();
        
        this.interactionIcon.SetActive(false);
        
        if(this.alreadyInteracted) {
            this.pistolGraphics.SetActive(false);
        }
    }

    public override IObservable<Unit> InteractObservable() {
        if(alreadyInteracted) {
            // A repeat interaction completes with one Unit and nothing else.
            return Observable.ReturnUnit();
        }
        
        // Work is deferred until subscription. Each subscription marks the trigger used and grants
        // the pistol before the show-off sequence starts.
        return Observable.Create<Unit>(observer => {
            alreadyInteracted = true;

            interactionIcon.SetActive(false);
            pistolGraphics.SetActive(false);

            var player = Player.instance;

            var inventory = player.temporaryInventory;

            inventory.gotPistol = true;
            inventory.bullets   = 3;

            // The returned subscription is the disposable for the whole chain, so disposing it
            // stops the show-off and the dialogs.
            return ItemShowOffMenu.Show()
                                  .SetPrefab(this.dummyPistolPrefab)
                                  .SetFinalUIPos(Menu<InGameUI>.instance.usePistolButton.transform.position)
                                  .RunAsObservable()
                                  .ContinueWith(_ => DialogMenu.ShowAsObservable(this.dialogs))
                                  .Subscribe(observer);
        });
    }

    public override void ShowInteractIcon(bool state) {
        // The icon never reappears after pickup, whatever state is passed.
        this.interactionIcon.SetActive(!alreadyInteracted && state);
    }
    
    protected override void OnStoreTurnData(Hashtable hashtable) {
        base.OnStoreTurnData(hashtable);

        hashtable["pistolGraphics"] = this.pistolGraphics.activeSelf;
        hashtable["alreadyInteracted"] = this.alreadyInteracted;
    }

    protected override void OnRewindTurn(Hashtable hashtable) {
        base.OnRewindTurn(hashtable);

        // Rewinding to a turn before pickup makes the pistol visible and interactable again.
        this.pistolGraphics.SetActive((bool)hashtable["pistolGraphics"]);
        this.alreadyInteracted = (bool) hashtable["alreadyInteracted"];
    }
    
}
