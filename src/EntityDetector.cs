/*
 * Tracks which Entity objects are inside this object's trigger collider and reports arrivals and
 * departures as C# events or as UniRx observables. Unity's trigger callbacks add an entity to
 * entitiesInside or remove it. An event fires only when membership actually changes, so a repeated
 * enter for an entity already listed raises nothing.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class EntityDetector : MonoBehaviour
{
    public List<Entity> entitiesInside;

    public event Action<Entity> OnEntityEnter;
    public event Action<Entity> OnEntityExit;

    /// <summary>
    /// Runs in the editor when the component is added or reset, and sets the object up as a trigger
    /// volume.
    /// </summary>
    void Reset()
    {
        // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts pass through this
        // detector.
        gameObject.layer = 2;

        if (!GetComponent<Collider>())
        {
            var boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.size = new Vector3(0.8f, 1f, 0.8f);
        }

        // This runs after the optional add, so whichever collider exists becomes a trigger;
        // without it OnTriggerEnter and OnTriggerExit would not fire.
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        var entity = other.GetComponent<Entity>();

        if (entity != null && !entitiesInside.Contains(entity))
        {
            entitiesInside.Add(entity);
            OnEntityEnter?.Invoke(entity);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        var entity = other.GetComponent<Entity>();

        if (entity != null && entitiesInside.Contains(entity))
        {
            entitiesInside.Remove(entity);
            OnEntityExit?.Invoke(entity);
        }
    }

    public bool Contains(Entity entity)
    {
        return entitiesInside.Contains(entity);
    }

    public IObservable<Entity> OnEntityEnterAsObservable()
    {
        // FromEvent attaches a handler to OnEntityEnter for each subscription and detaches it when
        // that subscription is disposed.
        return Observable.FromEvent<Entity>(e => OnEntityEnter += e, e => OnEntityEnter -= e);
    }

    public IObservable<Entity> OnEntityExitAsObservable()
    {
        return Observable.FromEvent<Entity>(e => OnEntityExit += e, e => OnEntityExit -= e);
    }
}
