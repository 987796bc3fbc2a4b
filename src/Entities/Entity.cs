using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of everything that stands on the tiles and takes part in the turns: it keeps a stack of
/// turn snapshots that GameManager stores and rewinds.
/// </summary>
public class Entity : MonoBehaviour, IHighlightObject
{
    [SerializeField] private GameObject outline;

    private readonly Stack<Hashtable> turnData = new Stack<Hashtable>();

    public Vector3 position => transform.position;

    protected virtual void Start()
    {
    }

    protected virtual void Reset()
    {
    }

    /// <summary>
    /// Takes a snapshot of this entity for the current turn.
    /// </summary>
    public void StoreTurnData()
    {
        var hashtable = new Hashtable();
        OnStoreTurnData(hashtable);
        turnData.Push(hashtable);
    }

    /// <summary>
    /// Goes back to the last stored snapshot; nothing happens when none is left.
    /// </summary>
    public void RewindTurn()
    {
        if (turnData.Count == 0)
            return;

        OnRewindTurn(turnData.Pop());
    }

    protected virtual void OnStoreTurnData(Hashtable hashtable)
    {
    }

    protected virtual void OnRewindTurn(Hashtable hashtable)
    {
    }

    /// <summary>
    /// The tile under this entity, or null.
    /// </summary>
    public Tile GetTile()
    {
        return Tile.GetTileAtPoint(transform.position);
    }

    /// <summary>
    /// True when a collider on the Wall layer lies between the two points, both raised half a unit.
    /// </summary>
    public static bool HasWall(Vector3 a, Vector3 b)
    {
        return Physics.Linecast(a + Vector3.up * 0.5f, b + Vector3.up * 0.5f, LayerMask.GetMask("Wall"));
    }

    public static bool HasWall(Tile a, Tile b)
    {
        return HasWall(a.position, b.position);
    }

    public virtual void SetOutline(bool state)
    {
        if (outline != null)
            outline.SetActive(state);
    }
}
