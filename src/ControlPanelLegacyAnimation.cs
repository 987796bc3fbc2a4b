/*
 * Panel action that plays a legacy Animation and optionally deactivates one object.
 */
using UnityEngine;

public class ControlPanelLegacyAnimation : ControlPanelRunnerBase {
    [SerializeField] private Animation anim;
    [SerializeField] private GameObject disableGameObject;

    public override void Run() {
        this.anim.Play();

        // The object to disable is optional; when none is assigned, only the animation plays.
        if(this.disableGameObject != null) {
            this.disableGameObject.SetActive(false);
        }
    }
}
