using System;
using UniRx;

/// <summary>
/// Something on a tile that the player's path can reach and act on.
/// </summary>
public interface IInteractable
{
    /// <summary>
    /// Whether the player may end its walk on the tile of this object.
    /// </summary>
    bool canJoinTile { get; }
    bool alreadyInteracted { get; }

    void ShowInteractIcon(bool state);
    IObservable<Unit> InteractObservable();
}
