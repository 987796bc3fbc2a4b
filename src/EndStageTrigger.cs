/*
 * Ends the stage when the player finishes a turn inside this trigger. 0.25 seconds after that turn
 * ends, the player is walked to exitPos, and 0.5 seconds later the game manager is told the stage
 * is complete. Trigger enter and exit keep the inside flag current.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(BoxCollider))]
public class EndStageTrigger : MonoBehaviour
{
    [SerializeField] Transform exitPos;
    bool hasPlayerInside;
    Player player;

    InGameUI gameUI;
    


    void Awake()
    {
        // Lookups happen in Awake so that Start can subscribe to the player.
        player = FindObjectOfType<Player>();
        gameUI  = FindObjectOfType<InGameUI>();
    }

    void Start()
    {
        player.OnEndTurnAsObservable()
            .Where(_ => hasPlayerInside)
            .Delay(TimeSpan.FromSeconds(0.25f))
            .Subscribe(_ => End())
            .AddTo(this);
    }

    void Reset()
    {
        GetComponent<Collider>().isTrigger = true;
        GetComponent<BoxCollider>().size = Vector3.one * 0.8f;

        exitPos = new GameObject("Player final point").transform;
        // The offset is set before parenting with worldPositionStays false, so it becomes a local
        // offset equal to the trigger's forward vector.
        exitPos.position += transform.forward;
        exitPos.SetParent(transform, false);
    }

    void End()
    {
        MovePlayerToExit();
        
        Observable
            .Timer(TimeSpan.FromSeconds(0.5f))
            .Subscribe(_ =>GameManager.instance.StageCompleted())
            .AddTo(this);
    }

    void MovePlayerToExit()
    {
        // Without an exit point the player stays put, but the stage still completes.
        if (exitPos)
            player.MoveLinear(exitPos.position);
    }


  

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Player>())
        {
            hasPlayerInside = true;
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<Player>())
        {
            hasPlayerInside = false;
        }
    }
}
