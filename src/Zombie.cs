/*
 * Turn-based enemy that runs a list of scripted action loops, one loop per turn.
 * ProcessTurnAsObservable picks the turn's work, runs moves, turns and sleeps as coroutines
 * wrapped in observables, and ends with EndTurn, which counts down stun and raises OnEndTurn. The
 * zombie spots the player with one-tile raycasts forward, left and right, and kills on sight. It
 * checks after each player move, during walks and after turns. The fields pos and rot hold where
 * the current actions will leave it; rewind snapshots, the gizmo and SkipAnimationToNextTurn all
 * use them. A Move that is blocked is finished on later turns through remainTilesToMove, and the
 * death methods disable the collider, cancel movement and drive animator parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Entities.Human;
using Entities.Human.Zombie;
using UniRx;
using UnityEngine;
using Sirenix.OdinInspector;
using Extensions;
using JetBrains.Annotations;

[SelectionBase]
public class Zombie : Human, IInteractable
{
    [Header("Turn setup")]
    [SerializeField] private bool waitForTrigger;
    /// <summary>
    /// Read only when waitForTrigger is set. Start subscribes to its interaction, and until that
    /// sets runNextTurn, each turn ends without acting.
    /// </summary>
    [ShowIf("waitForTrigger")][SerializeField] private Interactable triggerObject;  
    /// <summary>
    /// Cycled in order, one loop per acting turn; currentBrainLoopIndex wraps back to zero after
    /// the last loop.
    /// </summary>
    [SerializeField] private ZombieLoop[] brainLoop;

    [Space]
    public bool dieOnStart;
    [Space]
    [SerializeField] private EventType disableAfterEvent;

    [Title("Interaction stuff")]
    [SerializeField] private GameObject interactionIcon;
    [SerializeField] private GameObject stunIcon;
    [Title("Sound")]
    [SerializeField] private AudioSource sfc;
    [SerializeField] private AudioSystem.AudioGroup walkClip;
    [SerializeField] private AudioClip attackClip;
    [SerializeField] private AudioClip dieClip;
    [SerializeField] private AudioSystem.ScriptableAudioGroup walkSound;
    [Title("Misc")]
    [SerializeField] private ZombieType m_zombieType;
    public ParticleSystem dieParticle;
    
    public event Action OnEndTurn;
    public ZombieType zombieType => m_zombieType;
    
    /// <summary>
    /// True while MoveRoutine runs; AttackPlayer uses it to cancel the walk in progress.
    /// </summary>
    private bool isMoving;
    private int currentBrainLoopIndex;
    private int stunCount;

    /// <summary>
    /// Set only by the inspector ProcessTurn button; CancelMove disposes it.
    /// </summary>
    private IDisposable turnCancellation;
    private Animator anim;
    private new Collider collider;
    private bool runNextTurn;
    /// <summary>
    /// Tiles still owed from a blocked first Move of a loop. While above zero, other zombies' move
    /// counting treats this zombie as an obstacle.
    /// </summary>
    private int remainTilesToMove;
    /// <summary>
    /// Target rotation and grid position after the current actions, advanced before their
    /// animations start. They are stored for rewind and are what SkipAnimationToNextTurn jumps to.
    /// </summary>
    private Vector3 rot, pos;
    /// <summary>
    /// Per-zombie copy of the walkSound asset, made in Awake and played by PlayWalkSound.
    /// </summary>
    private AudioSystem.ScriptableAudioGroup walkSoundInstance;
    
    private void Awake()
    {
        walkSoundInstance = Instantiate(walkSound);
        
        collider = GetComponent<Collider>();
        anim = GetComponent<Animator>();
        // Targets start at the placed transform, so turn math and the first snapshot begin from
        // the scene position.
        rot = transform.eulerAngles;
        pos = transform.position;
        
        if (interactionIcon)
            interactionIcon.SetActive(false);

        if (stunIcon)
            stunIcon.SetActive(false);
    }
    
    protected override void Start()
    {
        base.Start();

        // Stops setup when the zombie was destroyed or put straight into the gassed pose; such a
        // zombie never listens for player moves or its trigger.
        if (PassInitialEvents() == false)
            return;
        
        // Every player tile move runs a sight check, so the player dies on stepping into view even
        // between zombie turns.
        Player.instance.OnMoveTile += Player_OnMoveTile;

        SnapToGrid();

        if (waitForTrigger)
            triggerObject.OnPlayerInteractAsObservable().Subscribe(_ => runNextTurn = true).AddTo(this);

        // A gas death also records the session key that PassInitialEvents looks for under
        // StartDeadByGas.
        if (dieOnStart)
            Die(null, DeathType.Gas);
    }

    private void OnDrawGizmos()
    {
        // Draws a line from the current position to the target pos, showing where the running move
        // will end.
        if (Application.isPlaying)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, pos);
            Gizmos.DrawSphere(pos, 0.1f);
        }
    }

    /// <summary>
    /// Jumps the animator to the end (normalized time 1) of the given state hash without calling
    /// Die, so no sound, death trigger or icon handling runs; the caller disables the collider.
    /// </summary>
    private void BeginDeadByGas()
    {
        var animator = GetComponent<Animator>();
        isDead = true;
        animator.SetBool("isDead", true);
        animator.Play(1006973463, 0, 1);
    }

    /// <summary>
    /// Returns false when Start must stop setup. PlayerAlreadyGotAGun unregisters the zombie from
    /// GameManager and destroys it once the inventory has the pistol. StartDeadByGas shows the
    /// zombie already dead when a gas death earlier in the session set the key. Unknown values are
    /// logged and treated like None.
    /// </summary>
    private bool PassInitialEvents()
    {
        switch (disableAfterEvent)
        {
            case EventType.None:
                return true;
            
            case EventType.PlayerAlreadyGotAGun:
                if (Dependency.GetInventory().gotPistol)
                {
                    GameManager.instance.UnRegisterZombie(this);
                    Destroy(gameObject);
                    return false;
                }

                return true;
            
            case EventType.StartDeadByGas:
                if (SessionPlayerPrefs.HasKey("ja morri pro gas"))
                {
                    GetComponent<Collider>().enabled = false;
                    BeginDeadByGas();
                    return false;
                }
                return true;
        
            default:
                Debug.LogException(new IndexOutOfRangeException("disableAfterEvent"));
                return true;
        }
    }

    void Player_OnMoveTile()
    {
        TryDetectAndKillPlayer();
    }

    public bool DetectAndKillPlayer()
    {
        // Needs a player hit by one of the three rays, not dead, with no wall between the two
        // tiles. Unlike TryDetectAndKillPlayer, it ignores this zombie's own stun or death.
        if (TryGetPlayer(out var maybePlayer) && maybePlayer.isDead == false && Entity.HasWall(GetTile(), maybePlayer.GetTile()) == false)
        {
            AttackPlayer(maybePlayer);
            return true;
        }

        return false;
    }

    public bool TryDetectAndKillPlayer()
    {
        if (isStunned || isDead)
            return false;
        
        return DetectAndKillPlayer();
    }

    /// <summary>
    /// Stops any walk first so the zombie stays where it saw the player. It turns to face the
    /// player over 0.25 s, but the player dies at once rather than after the animation.
    /// </summary>
    public void AttackPlayer(Player p)
    {
        if (isMoving)
            CancelMove();
        
        transform.DOLookAt(p.transform.position, 0.25f).SetEase(Ease.Flash);
        p.Die(gameObject);
        anim.SetTrigger(AnimKeys.onAttack);
        
        AudioSource.PlayClipAtPoint(attackClip, transform.position);
    }
    
    public bool TryGetPlayer(out Player player)
    {
        return TryGetPlayerFromSides(transform.position, out player);
    }

    /// <summary>
    /// Order is forward, then left, then right; nothing behind the zombie is checked.
    /// </summary>
    public bool TryGetPlayerFromSides(Vector3 position, out Player player)
    {
        if (TryGetPlayerFromDirection(position, transform.forward, out player))
            return true;
        
        if (TryGetPlayerFromDirection(position, -transform.right, out player))
            return  true;

        if (TryGetPlayerFromDirection(position, transform.right, out player))
            return true;
        
        return false;
    }

    public static bool TryGetPlayerFromDirection(Vector3 position, Vector3 direction, out Player player)
    {
        // The ray starts one unit above the given position and is one unit long, so only the
        // adjacent tile is seen. The mask limits which layers it can hit, and a hit on a collider
        // without Player returns false.
        var ray = new Ray(position + Vector3.up, direction);
        Debug.DrawRay(ray.origin, ray.direction, Color.red);
        
        if (Physics.Raycast(ray, out var hit, 1, 256))
        {
            player = hit.transform.GetComponent<Player>();
            return player != null;
        }

        player = null;
        return false;
    }

    /// <summary>
    /// StopAllCoroutines ends every coroutine started on this component, including nested
    /// MoveRoutine and RotateRoutine. The pos and rot targets are left as they were.
    /// </summary>
    void CancelMove()
    {
        turnCancellation?.Dispose();
        StopAllCoroutines();
        
        isMoving = false;
    }
    
    /// <summary>
    /// Only sets the walk animator trigger and waits; no transform movement is done here. Values
    /// other than 1 to 3 start no animation but still wait.
    /// </summary>
    IEnumerator MoveRoutine(int tiles)
    {
        isMoving = true;
        switch (tiles)
        {
            case 0: break;
            case 1: Walk1Tile(); break;
            case 2: Walk2Tile(); break;
            case 3: Walk3Tile(); break;
        }

        // Counts down one second in fixed steps, with a sight check after each physics step. With
        // a 0.02 s step, 1 − 0.02n > 0 holds for about 49 iterations.
        for (var secsToWait = 1f; (secsToWait -= Time.fixedDeltaTime) > 0f; )
        {
            yield return new WaitForFixedUpdate();
            TryDetectAndKillPlayer();
        }

        // Snaps to the tile centre and a 90° heading once the walk animation has had its second.
        SnapToGrid();
        
        isMoving = false;
    }
    
    /// <summary>
    /// As with walking, the animator does the turning. After one second the heading is rounded to
    /// 90° and the new facing is checked for the player.
    /// </summary>
    IEnumerator RotateRoutine(ZombieAction.RotateDirection rotateDirection)
    {
        switch (rotateDirection)
        {
            case ZombieAction.RotateDirection.Right: TurnRight(); break;
            case ZombieAction.RotateDirection.Left: TurnLeft(); break;
            case ZombieAction.RotateDirection._180: Turn180(); break;
        }

        yield return new WaitForSeconds(1);
        
        SnapToGrid();
        TryDetectAndKillPlayer();
    }

    /// <summary>
    /// Runs a loop's actions in order, waiting for each. If the player is already in sight, the
    /// zombie kills and runs no actions.
    /// </summary>
    IEnumerator ProcessBrainRoutine(ZombieLoop loop)
    {
        if (TryDetectAndKillPlayer()) yield break;
        
        foreach (var action in loop.actions)
        {
            switch (action.actionType)
            {
                case ZombieAction.ActionType.Sleep: yield return new WaitForSeconds(action.sleepSeconds); break;
                case ZombieAction.ActionType.Move:
                    // Free tiles are counted when this action runs, so earlier actions in the same
                    // loop affect it; a shortfall here is not kept in remainTilesToMove.
                    var availableTilesToMove = CountValidAvailableTilesToMove(action.tilesToMove);
                    pos += transform.forward * availableTilesToMove;
                    yield return StartCoroutine(MoveRoutine(availableTilesToMove));
                    break;
                
                case ZombieAction.ActionType.Turn:
                    rot += action.AngleToEuler();
                    yield return StartCoroutine(RotateRoutine(action.AngleToDir()));
                    break;
                
                default:
                    Debug.LogError(new ArgumentOutOfRangeException(nameof(loop)));
                    break;
            }
        }
    }

    /// <summary>
    /// Stun counts down once per ended turn. Stun sets 3, so on the third EndTurn RemoveStun clears
    /// it and checks for the player.
    /// </summary>
    void EndTurn()
    {
        if (isStunned)
        {
            if ((stunCount -= 1) <= 0)
            {
                RemoveStun();
            }
        }
        
        OnEndTurn?.Invoke();
    }

    /// <summary>
    /// Entry point for a turn, with three outcomes. Waiting for a trigger just ends the turn. An
    /// immediate kill returns without EndTurn, so OnEndTurn is not raised and stun does not count
    /// down. Otherwise the brain loop runs. Index and pos changes happen when this is called, while
    /// the coroutines start on subscription, so each returned observable should be subscribed once.
    /// </summary>
    public IObservable<Unit> ProcessTurnAsObservable()
    {
        if (waitForTrigger && runNextTurn == false)
            return Observable.ReturnUnit().Do(_ => EndTurn());
        
        if (isDead == false && TryDetectAndKillPlayer())
            return Observable.ReturnUnit();
        
        // Consumes the trigger, so each interaction grants one acting turn.
        runNextTurn = false;
        return DoTheFuckingTurn();
    }

    /// <summary>
    /// Dead, stunned or loop-less zombies only end the turn. Only a Move that is the loop's first
    /// action is split across turns when blocked. The loop index advances only when the loop runs
    /// or its pending move completes, so a blocked zombie retries the same loop.
    /// </summary>
    private IObservable<Unit> DoTheFuckingTurn()
    {
        if (brainLoop.Length == 0 || isDead || isStunned)
            return Observable.ReturnUnit().Do(_ => EndTurn());
        
        var loop = brainLoop[currentBrainLoopIndex];

        if (loop.actions[0].actionType == ZombieAction.ActionType.Move)
        {
            var originalAmount = loop.actions[0].tilesToMove;
            var availableTilesToMove = CountValidAvailableTilesToMove(originalAmount);

            // Finishes an earlier cut-short move. Example: 3 tiles were wanted, 1 was walked, so 2
            // remain. Next turn has 1 free: walk 1, 1 remains. The turn after has 2 free: walk the
            // last 1, run the loop's remaining actions and advance the loop.
            if (remainTilesToMove > 0)
            {
                int tilesToMove;
                // Fully blocked: nothing moves and the remainder waits for a later turn.
                if (availableTilesToMove <= 0)
                    return Observable.ReturnUnit().Do(_ => EndTurn());
                if (availableTilesToMove >= remainTilesToMove)
                {
                    tilesToMove = remainTilesToMove;
                    remainTilesToMove = 0;
                }
                else
                {
                    tilesToMove = availableTilesToMove;
                    remainTilesToMove -= availableTilesToMove;
                }

                pos += transform.forward * tilesToMove;

                var move = Observable.FromCoroutine(() => MoveRoutine(tilesToMove));
                if (remainTilesToMove <= 0)
                {
                    // Pre-increment then modulo wraps the index; for example, index 2 of 3 loops
                    // becomes 0.
                    currentBrainLoopIndex = ++currentBrainLoopIndex % brainLoop.Length;
                    // The first action is the Move just finished, so it is dropped from the
                    // actions that follow.
                    var rest = new ZombieLoop { actions = loop.actions.Skip(1).ToArray() };
                    move = move.ContinueWith(_ => Observable.FromCoroutine(() => ProcessBrainRoutine(rest)));
                }

                return move.Do(_ => EndTurn());
            }

            // First blockage: walk what fits and save the shortfall. For example, 4 wanted and 2
            // free walks 2 and sets remainTilesToMove to 2; the loop index stays and the loop's
            // other actions wait.
            if (availableTilesToMove < originalAmount)
            {
                remainTilesToMove = originalAmount - availableTilesToMove;
                pos += transform.forward * availableTilesToMove;
                return Observable.FromCoroutine(() => MoveRoutine(availableTilesToMove)).Do(_ => EndTurn());
            }
        }

        // Normal path: advance the index now, then run the whole loop.
        if (++currentBrainLoopIndex >= brainLoop.Length)
            currentBrainLoopIndex = 0;
        
        return Observable.FromCoroutine(() => ProcessBrainRoutine(loop)).Do(_ => EndTurn());
    }

    /// <summary>
    /// Steps along the tiles straight ahead and returns how many can be entered before the first
    /// blocker. A tile with a BoxDraggable, or a zombie that is stunned or still owes tiles,
    /// blocks; other interactables, active zombies and points with no tile do not. Example: desired
    /// 3 with a box on the second tile returns 1.
    /// </summary>
    private int CountValidAvailableTilesToMove(int desiredAmount)
    {
        if (desiredAmount <= 0)
            return 0;
        
        for (int i = 1; i <= desiredAmount; i++)
        {
            if (Tile.TryGetTileAtPoint(transform.position + transform.forward * i, out var tile))
            {
                var interactable = tile.GetInteractable();
                if (interactable == null)
                    continue;
                
                var otherZombie = interactable as Zombie;
                var draggable = interactable as BoxDraggable;
                if (otherZombie == null && draggable == null)
                    continue;

                if (otherZombie != null && otherZombie.isStunned == false && otherZombie.isBlockedByFromFreeMove == false)
                    continue;

                return i - 1;
            }
        }

        return desiredAmount;
    }

    /// <summary>
    /// Position is tweened to the tile centre over 0.25 s, but the heading is set at once to the
    /// nearest multiple of 90°: 87° gives round(0.97) = 1, so 90°. With no tile, only the heading
    /// changes.
    /// </summary>
    private void SnapToGrid()
    {
        var tile = GetTile();

        if (tile)
        {
            transform.DOMove(tile.position, 0.25f, false);
        }
        
        var nearest90Angle = Mathf.RoundToInt(transform.eulerAngles.y / 90.0f);
        var nearest90AngleInDegrees = nearest90Angle * 90f;
        transform.eulerAngles = transform.eulerAngles.WithY(nearest90AngleInDegrees);
    }

    /// <summary>
    /// Plain Die defaults to a stab death.
    /// </summary>
    public override void Die(GameObject origin)
    {
        Die(origin, DeathType.Stab);
    }
    
    /// <summary>
    /// Unlike DieByPistol and DieByStab, this sets no fall direction and always calls the base Die
    /// with the given origin.
    /// </summary>
    public void Die(GameObject origin, DeathType deathType)
    {
        base.Die(origin);
        
        if (interactionIcon)
            interactionIcon.SetActive(false);

        if (stunIcon)
            stunIcon.SetActive(false);

        if (deathType == DeathType.Gas)
            SessionPlayerPrefs.SetKey("ja morri pro gas");
        
        collider.enabled = false;
        
        CancelMove();
        
        anim.SetTrigger(AnimKeys.onDie);
        anim.SetInteger(AnimKeys.deathType, (int)deathType);
        anim.SetBool(AnimKeys.isDead, true);
        sfc.PlayOneShot(dieClip);
    }

    [DisableInEditorMode]
    [DisableIf("isDead")]
    [ButtonGroup("Death")]
    public void DieByPistol()
    {
        base.Die(null);
        sfc.PlayOneShot(dieClip);

        if (interactionIcon)
            interactionIcon.SetActive(false);

        if (stunIcon)
            stunIcon.SetActive(false);

        collider.enabled = false;

        CancelMove();
        
        var deathType = (int)DeathType.BulletHead;
        var randomDirection = (int)GetAllValidFallDirections().Random();
        
        anim.SetTrigger(AnimKeys.onDie);
        anim.SetInteger(AnimKeys.deathType, deathType);
        anim.SetInteger(AnimKeys.deathFallDirection, randomDirection);
        anim.SetBool(AnimKeys.isDead, true);
    }
    
    [DisableInEditorMode]
    [DisableIf("isDead")]
    [ButtonGroup("Death")]
    public void DieByStab()
    {
        base.Die(null);
        sfc.PlayOneShot(dieClip);
        
        if (interactionIcon)
            interactionIcon.SetActive(false);

        if (stunIcon)
            stunIcon.SetActive(false);

        collider.enabled = false;

        CancelMove();

        var deathType = (int)DeathType.Stab;
        var randomDirection = (int)GetAllValidFallDirections().Random();

        anim.SetTrigger(AnimKeys.onDie);
        anim.SetInteger(AnimKeys.deathType, deathType);
        anim.SetInteger(AnimKeys.deathFallDirection, randomDirection);
        anim.SetBool(AnimKeys.isDead, true);
    }
    
    [Obsolete("Evite usar essa função pois ela induz ao erro")]
    public void DieWithCombo(GameObject origin, int comboIndex)
    {
        // comboIndex is cast straight to DeathType, so it must match the enum's numeric values.
        var deathType = (DeathType)comboIndex;
        Die(origin, deathType);
    }

    public void ShowInteractIcon(bool state)
    {
        // Ignored once dead; the death methods hide the icon themselves.
        if (interactionIcon && isDead == false)
            interactionIcon.SetActive(state);
    }

    public IObservable<Unit> InteractObservable() => Observable.ReturnUnit();

    /// <summary>
    /// Both follow isDead: a corpse can share its tile and counts as already interacted with.
    /// </summary>
    public bool canJoinTile => isDead;
    public bool alreadyInteracted => isDead;
    public bool isStunned => stunCount > 0;
    public bool isBlockedByFromFreeMove => remainTilesToMove > 0;

    public IObservable<Unit> OnEndTurnAsObservable()
    {
        return Observable.FromEvent(e => OnEndTurn += e, e => OnEndTurn -= e);
    }

    /// <summary>
    /// Stores the pos and rot targets rather than the transform, so a rewind lands on the tile and
    /// heading the zombie was heading to.
    /// </summary>
    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        SaveAnimatorStates(hashtable);
        
        hashtable["isDead"] = isDead;
        hashtable["rot"] = rot;
        hashtable["pos"] = pos;
        hashtable["col"] = collider.enabled;
        hashtable["stunLeftCount"] = stunCount;
        hashtable["currentBrainLoop"] = currentBrainLoopIndex;
        hashtable["remainTileToMove"] = remainTilesToMove;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        RestoreAnimatorStates(hashtable);
        
        isDead = (bool)hashtable["isDead"];
        // Position and rotation jump straight to the stored targets, with no snapping tween.
        transform.position = pos =  (Vector3)hashtable["pos"];
        transform.eulerAngles = rot = (Vector3)hashtable["rot"];
        collider.enabled = (bool)hashtable["col"];
        stunCount = (int)hashtable["stunLeftCount"];
        remainTilesToMove = (int)hashtable["remainTileToMove"];
        currentBrainLoopIndex = (int)hashtable["currentBrainLoop"];
        
        ShowInteractIcon(false);
        // The stun icon follows the restored count directly, without the one-second delay used by
        // Stun.
        stunIcon.SetActive(stunCount > 0);
    }

    public override void SetOutline(bool state)
    {
        // Corpses never get an outline.
        base.SetOutline(state && isDead == false);
    }

    [ButtonGroup("Stun shit")]
    [DisableInEditorMode]
    void RemoveStun()
    {
        stunCount = 0;
        stunIcon.SetActive(false);
        anim.SetBool(AnimKeys.isStuned, false);
        
        if (isDead == false)
            TryDetectAndKillPlayer();
    }

    /// <summary>
    /// Fast-forwards the current turn. It samples the path toward pos at 0, 20, 40, 60 and 80
    /// percent, using the current facing. If the player is seen, it stops there, snaps, attacks and
    /// returns false. Otherwise it resets the animator, jumps to pos and rot, checks sight, stops
    /// its coroutines and ends the turn. No loops or death returns true untouched.
    /// </summary>
    public bool SkipAnimationToNextTurn()
    {
        if (currentBrainLoop == null || isDead)
            return true;
        
        for (var i = 0; i < 5; i++)
        {
            var lerpPosition = Vector3.Lerp(transform.position, pos, i / 5f);
            if (TryGetPlayerFromSides(lerpPosition, out var player))
            {
                transform.position = lerpPosition;
                SnapToGrid();
                AttackPlayer(player);
                return false;
            }
        }
        
        anim.Rebind();
        transform.position = pos;
        transform.eulerAngles = rot;
        TryDetectAndKillPlayer();
        StopAllCoroutines();
        EndTurn();

        return true;
    }

    public Direction[] GetAllValidFallDirections()
    {
        // Order is forward, back, left, right. A direction is kept when its neighbour tile exists,
        // has no wall in between and holds no BoxDraggable.
        var directions = new List<Direction>();
        if (CanFallToDirection(transform.forward))
            directions.Add(Direction.Forward);
        if (CanFallToDirection(-transform.forward))
            directions.Add(Direction.Backward);
        if (CanFallToDirection(-transform.right))
            directions.Add(Direction.Left);
        if (CanFallToDirection(transform.right))
            directions.Add(Direction.Right);

        return directions.ToArray();
    }

    public bool CanFallToDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.Forward:
                return CanFallToDirection(transform.forward);
            case Direction.Backward:
                return CanFallToDirection(-transform.forward);
            case Direction.Left:
                return CanFallToDirection(-transform.right);
            case Direction.Right:
                return CanFallToDirection(transform.right);
            default:
                throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
        }
    }

    bool CanFallToDirection(Vector3 direction)
    {
        // The neighbour is found from this tile's centre plus a unit vector, so tiles are one
        // world unit apart.
        var searchPosition = GetTile().position + direction;
        var tile = Tile.GetTileAtPoint(searchPosition);
        
        if (tile == null)
            return false;
        
        if (Tile.HasWall(transform.position, tile.position))
            return false;
        
        if (tile.GetObject<BoxDraggable>())
            return false;
        
        return true;
    }

    [ButtonGroup("Stun shit")]
    [DisableInEditorMode]
    public void Stun()
    {
        // Stunning again resets the count to 3 rather than adding to it.
        stunCount = 3;

        anim.SetBool(AnimKeys.isStuned, true);
        // The icon shows one second later, presumably after the stun animation starts, if the
        // zombie is still stunned and alive then. The subscription is tied to this object's lifetime.
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => stunIcon.SetActive(isStunned && isDead == false)).AddTo(this);
    }

    [Button(ButtonSizes.Small)]
    [DisableInEditorMode]
    void ProcessTurn()
    {
        // Debug turn from the inspector; keeping the subscription lets CancelMove dispose it.
        turnCancellation = ProcessTurnAsObservable()
            .Take(1)
            .Subscribe();
    }

    [ButtonGroup("turnDebug")]
    [DisableInEditorMode]
    void TurnLeft()
    {
        anim.SetTrigger(AnimKeys.onTurnLeft);
    }

    [ButtonGroup("turnDebug")]
    [DisableInEditorMode]
    void TurnRight()
    {
        anim.SetTrigger(AnimKeys.onTurnRight);
    }

    [ButtonGroup("turnDebug")]
    [DisableInEditorMode]
    void Turn180()
    {
        anim.SetTrigger(AnimKeys.onTurn180);
    }

    [ButtonGroup("walkDebug")]
    [DisableInEditorMode]
    void Walk1Tile()
    {
        // walkIndex is zero-based, so 0 selects the one-tile walk.
        anim.SetInteger(AnimKeys.walkIndex, 0);
        anim.SetTrigger(AnimKeys.onWalk);
    }

    [ButtonGroup("walkDebug")]
    [DisableInEditorMode]
    void Walk2Tile()
    {
        anim.SetInteger(AnimKeys.walkIndex, 1);
        anim.SetTrigger(AnimKeys.onWalk);
    }

    [ButtonGroup("walkDebug")]
    [DisableInEditorMode]
    void Walk3Tile()
    {
        anim.SetInteger(AnimKeys.walkIndex, 2);
        anim.SetTrigger(AnimKeys.onWalk);
    }

    void PlayWalkSound()
    {
        walkSoundInstance.audioGroup.Play();
    }

    [CanBeNull]
    ZombieLoop currentBrainLoop => brainLoop.Length == 0 ? null : brainLoop[currentBrainLoopIndex];
    
    /// <summary>
    /// Parameter hashes computed once for the animator calls. The strings must match the Animator
    /// Controller's parameter names.
    /// </summary>
    public static class AnimKeys
    {
        public static readonly int onTurnLeft = Animator.StringToHash("onTurnLeft");
        public static readonly int onTurnRight = Animator.StringToHash("onTurnRight");
        public static readonly int onTurn180 = Animator.StringToHash("onTurn180");
        public static readonly int onWalk = Animator.StringToHash("onWalk");
        public static readonly int walkIndex = Animator.StringToHash("walkIndex");
        public static readonly int isStuned = Animator.StringToHash("isStuned");
        public static readonly int onAttack = Animator.StringToHash("onAttack");
        public static readonly int onDie = Animator.StringToHash("onDie");
        public static readonly int isDead = Animator.StringToHash("isDead");
        public static readonly int deathType = Animator.StringToHash("deathType");
        public static readonly int deathFallDirection = Animator.StringToHash("death_fall_direction");
    }

    public enum TurnMode
    {
        Default, Trigger
    }
    
    /// <summary>
    /// Chosen per zombie in disableAfterEvent and acted on by PassInitialEvents.
    /// </summary>
    public enum EventType
    {
        None, PlayerAlreadyGotAGun, StartDeadByGas
    }
}

/// <summary>
/// One step of a brain loop. Only the field matching actionType is read, and ShowIf hides the other
/// fields in the inspector.
/// </summary>
[Serializable]
public class ZombieAction
{
    public enum ActionType
    {
        Sleep, Move, Turn
    }

    public enum RotateDirection
    {
        Right, Left, _180
    }

    public ActionType actionType;

    [ShowIf("actionIsMove")]
    [Header("Move")]
    public int tilesToMove;
    
    [ShowIf("actionIsTurn")]
    [Header("Turn")]
    public float angleToTurn;
    
    [ShowIf("actionIsSleep")] 
    [Header("Sleep")]
    public float sleepSeconds;
    
    bool actionIsMove() => actionType == ActionType.Move;
    bool actionIsSleep() => actionType == ActionType.Sleep;
    bool actionIsTurn() => actionType == ActionType.Turn;

    /// <summary>
    /// Only the sign and size of angleToTurn matter. Above 90 either way is a half turn, any other
    /// positive value is Right, and zero or negative is Left: -135 gives _180, 45 gives Right, 0
    /// gives Left.
    /// </summary>
    public RotateDirection AngleToDir()
    {
        if (Mathf.Abs(angleToTurn) > 90)
            return RotateDirection._180;
        if (angleToTurn > 0)
            return RotateDirection.Right;
        return RotateDirection.Left;
    }

    /// <summary>
    /// Returns exact 90° steps, so rot accumulates whole quarter turns whatever angleToTurn holds.
    /// </summary>
    public Vector3 AngleToEuler()
    {
        switch (AngleToDir())
        {
            case RotateDirection.Right:
                return new Vector3(0, 90, 0);
            case RotateDirection.Left:
                return new Vector3(0, -90, 0);
            case RotateDirection._180:
                return new Vector3(0, 180, 0);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}

[Serializable]
public class ZombieLoop
{
    /// <summary>
    /// Run in order within one turn. DoTheFuckingTurn reads actions[0], so each loop needs at least
    /// one action.
    /// </summary>
    public ZombieAction[] actions;
}
