/*
 * Kills any Human that enters this trigger by gas a quarter second later, zombies through Die with
 * DeathType.Gas and other humans as Player through DieByGas; AddTo ties the timer to this object.
 */
using System;
using UniRx;
using UnityEngine;

public class KillOnEnter : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        var human = other.GetComponent<Human>();

        if (human == null)
            return;

        Observable.Timer(TimeSpan.FromSeconds(0.25f)).Subscribe(_ =>
            {
                if (human is Zombie)
                    (human as Zombie).Die(null, DeathType.Gas);
                else
                    (human as Player).DieByGas();
            }).AddTo(this);
    }
}
