/*
 * Drives the camera through three modules that share the same Camera and Player: cinematic, follow
 * and drag. Awake builds and wires them. Start calls their Start hooks and, after one second,
 * enables movement and links dragging with following. Update gives each frame to whichever module
 * the current mode selects.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UniRx;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private BoxCollider camLimiter;
    [SerializeField] private float height = 12;
    [SerializeField] private Vector3 panoramaPos;

    [ShowInInspector] private FollowModule followModule;
    [ShowInInspector] private DragModule dragModule;
    [ShowInInspector] private CinematicModule cinematicModule;

    private Player player;
    private Camera cam;
    private bool canMove;

    private void Awake()
    {
        player = FindObjectOfType<Player>();
        cam = GetComponent<Camera>();

        var highlightables = FindObjectsOfType<MonoBehaviour>().FilterCast<IHighlightObject>().ToArray();
        var tiles = FindObjectsOfType<Tile>();

        followModule = new FollowModule(camLimiter, height, panoramaPos, highlightables, tiles);
        cinematicModule = new CinematicModule();
        dragModule = new DragModule(followModule);


        cinematicModule.camera = followModule.camera = dragModule.camera = cam;
        cinematicModule.player = followModule.player = dragModule.player = player;
    }

    private IEnumerator Start()
    {
        cinematicModule.Start();
        followModule.Start();
        dragModule.Start();

        yield return new WaitForSeconds(1);

        canMove = true;
        // Dragging turns following off, and the player beginning to move turns it back on; the
        // Where lets only the first drag event of each stretch write the flag.
        dragModule.OnDragUpdateObservable()
            .Where(_ => !followModule.dontFollowPlayer)
            .Subscribe(_ => followModule.dontFollowPlayer = true)
            .AddTo(this);

        player.OnBeginMove += () => followModule.dontFollowPlayer = false;
    }

    private void OnEnable()
    {
        // On every enable, including the first one right after Awake, the follow target is reset
        // to where the camera already is.
        if (followModule != null)
        {
            followModule.dontClampUntilPlayerCentralizeSelf = true;
            followModule.targetPointToMove = transform.position;
        }
    }

    private void Update()
    {
        if (!canMove) return;

        // Cinematic mode takes priority over panorama mode, which takes priority over normal play.
        // In normal play, dragging and clamping pause while the player builds a walk path or
        // begins moving a box, but following still updates.
        if (cinematicModule.inCinematicMode)
            cinematicModule.Update();
        else if (followModule.isOnPanoramaMode)
            followModule.Update();
        else
        {
            if (!player.isCreatingWalkPath && player.state != PlayerState.BeginMoveBox)
            {
                dragModule.Update();
                followModule.ClampCamera();
            }

            followModule.Update();
        }
    }

    [CanBeNull]
    public CameraModule GetModule(Type moduleType)
    {
        // Exact runtime types are compared, so asking for a base type such as CameraModule returns
        // null.
        foreach (var module in new CameraModule[] {followModule, cinematicModule, dragModule})
        {
            if (module.GetType() == moduleType)
                return module;
        }

        return null;
    }

    [CanBeNull]
    public T GetModule<T>() where T : CameraModule =>
        GetModule(typeof(T)) as T;

    [Button]
    private void SavePositionToPanoramaMode()
    {
        panoramaPos = transform.position;
    }

    [Button]
    private void SaveHeight() => height = transform.position.y;
}
