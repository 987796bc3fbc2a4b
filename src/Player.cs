/*
 * Drives the grid-based player character. Update reads a touch or mouse drag and builds a path of
 * adjacent tiles, and on release the path runs as a chain of UniRx observables that walk, stab
 * zombies, interact with objects or push a box, then ends the turn. InputUpdate builds the shared
 * path state (waypointList plus up to two claimed interactables) through AddWaypoint,
 * RemoveWaypoint and CanAddWaypoint. RunWaypointActionsObservable consumes it, and ClearWaypoints
 * and EndTurn reset it. Input is read only while state is Idle, so each action sets a busy state
 * and returns to Idle when its coroutine, timer or tween completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Entities.Human;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

/// <summary>
/// Services arrive through the Zenject-injected Constructor, and the Animator and
/// CommandsFromAnimation come from the same GameObject in Awake; most methods need both before they
/// are called.
/// </summary>
public class Player : Human 
	{
		/// <summary>
		/// First target claimed along the current path. It and secondInteractable limit a path to
		/// two interactions, and both are cleared by EndTurn, by death and when their tile is
		/// backtracked.
		/// </summary>
		[ShowInInspector, ReadOnly]
		private IInteractable firstInteractable;
		[ShowInInspector, ReadOnly]
		private IInteractable secondInteractable;

		/// <summary>
		/// Read by CanAddWaypoint after a zombie is claimed. Counting from the zombie's tile to the
		/// path end, a new tile is allowed only while that count is at or below this value, so with
		/// 2 the path may go two tiles past the zombie.
		/// </summary>
		[Title("Misc")]
		[SerializeField]
		private int secondTargetMaxDistance = 2;

		/// <summary>
		/// Units per second for MovePathRoutine, multiplied up for longer paths; box pushing passes
		/// it to DOTween as a speed-based value.
		/// </summary>
		[SerializeField]
		private float walkSpeed = 3;
		
		/// <summary>
		/// Raised by BeginTurn, EndTurn, MovePathRoutine, MovePathObservable and the box tween's
		/// updates; the AsObservable methods near the end wrap them for UniRx subscribers.
		/// </summary>
		public event Action OnBeginTurn;
		public event Action OnEndTurn;
		public event Action OnBeginMove;
		public event Action OnMoveTile;
		public event Action OnEndMove;
		
		public Animator anim { get; private set; }

		[ShowInInspector, DisableInEditorMode]
		public TemporaryInventory temporaryInventory { get; private set; }
		
		public PlayerState state { get; private set; }

		/// <summary>
		/// Written to and read from the turn hashtable under the key brickCount; UseBrick lowers it
		/// by one per throw.
		/// </summary>
		public int brickCount { get; set; }

		public bool isCreatingWalkPath { get; private set; }

		/// <summary>
		/// Derived from state alone, so Die and DieByGas set Dead, and OnRewindTurn setting Idle
		/// makes the player alive again.
		/// </summary>
		public override bool isDead => state == PlayerState.Dead;

		/// <summary>
		/// Starts true, so the first drag works before any BeginTurn call.
		/// </summary>
		private bool m_isMyTurn = true;

		public bool isMyTurn
		{
			get => m_isMyTurn;
			private set => m_isMyTurn = value;
		}

		#region Hand Object
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject smokingPipe;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject stone;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject bottle;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject flask;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject knife;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject pistol;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject pistolSplash;
		[FoldoutGroup("Hand Object"), SerializeField]
		private GameObject bandage;

		/// <summary>
		/// Picks which of the serialized hand objects above ChangeHandObject shows; pistolSplash
		/// has no entry because UsePistol flashes it on its own.
		/// </summary>
		public enum HandObjectType
		{
			Bandage,
			Bottle,
			Flask,
			Knife,
			Pistol,
			SmokePipe,
			Stone
		}
		#endregion

		#region Audio
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private const string KEY_EDITOR_AUDIO_GROUP = "Audio";

		[FoldoutGroup("Audio"), SerializeField]
		private AudioSource audioSource;
		
		// Walk Sound
		[Title("Walk sound")]
		[FoldoutGroup("Audio"), SerializeField]
		private AudioSource walkAudioSource;

		[FoldoutGroup("Audio"), SerializeField]
		private AudioSystem.ScriptableAudioGroup defaultWalkSound;
		[FoldoutGroup("Audio"), SerializeField]
		private AudioSystem.ScriptableAudioGroup grassWalkSound;
		[FoldoutGroup("Audio"), SerializeField]
		private AudioSystem.ScriptableAudioGroup metalWalkSound;
		/// <summary>
		/// Set by CheckGroundSound before each footstep; it is null when no GroundSound is hit, and
		/// walkClip then falls back to defaultWalkSound.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		private AudioSystem.AudioGroup m_walkClipOverride;

		private AudioSystem.AudioGroup walkClip => m_walkClipOverride ?? defaultWalkSound;
		
		/// <summary>
		/// Grows every frame in WalkSound and is reset after each footstep, which keeps steps at
		/// least 0.3 seconds apart.
		/// </summary>
		private float walkingSoundWaitTimer;
		
		// Pistol Sound
		[Title("Pistol")]
		[FoldoutGroup("Audio"), SerializeField]
		private AudioSystem.AudioGroup equipPistolClip;
		[FoldoutGroup("Audio"), SerializeField]
		private AudioSystem.AudioGroup firePistolClip;
		
		// Die Sound
		[Title("Others")]
		[FoldoutGroup("Audio"), SerializeField]
		private AudioSource dieClip;
		
		/// <summary>
		/// Time.time of the last no-ammo reaction; UsePistol shows it again only after more than 5
		/// seconds.
		/// </summary>
		private float lastOutOfBulletAnimTime;
		#endregion
	
		/// <summary>
		/// Layers hit by the tile raycasts in InputUpdate and OnClickOnTileAsObservable.
		/// </summary>
		[SerializeField]
		private LayerMask waypointMask;

		private Camera camera;

		[ShowInInspector, DisableInEditorMode]
		private Inventory inventory;

		private Tile underTile;
		/// <summary>
		/// The drag path in order. Index 0 must lie within 0.5 units of the player, and each later
		/// tile is an unvisited neighbour of the one before it with no wall between them.
		/// </summary>
		private List<Tile> waypointList = new List<Tile>();

		private GameObject currentHandObject;

		private CommandsFromAnimation commandsFromAnimation;
		/// <summary>
		/// Subscription of the running walk or box push; Die and DieByGas dispose it to stop that
		/// action midway.
		/// </summary>
		private IDisposable actionCancelation;

		private CinematicModule cinematicModule;
		private AudioSystem.AudioManager audioSystem;

		[System.Obsolete]
		public static Player instance { get; private set; }
		/// <summary>
		/// Runs before Start, so anim and commandsFromAnimation are set by the time Start changes
		/// the hand object and subscribes the idle animations.
		/// </summary>
		private void Awake()
		{
			instance = this;
			anim = GetComponent<Animator>();
			commandsFromAnimation = GetComponent<CommandsFromAnimation>();
		}

		/// <summary>
		/// Zenject method injection; it supplies the camera used for tile raycasts, both
		/// inventories used by UsePistol and the cinematic and audio services.
		/// </summary>
		[Inject]
		public void Constructor(CinematicModule cinematicModule, Camera mainCamera, Inventory inventory,
			TemporaryInventory temporaryInventory, AudioSystem.AudioManager audioSystem)
		{
			this.cinematicModule = cinematicModule;
			this.temporaryInventory = temporaryInventory;
			this.inventory = inventory;
			this.audioSystem = audioSystem;
			this.camera = mainCamera;
		}

		protected override void Start()
		{
			base.Start();
			
			// Footstep polling runs each frame for the object's lifetime; AddTo(this) ends it when
			// the GameObject is destroyed.
			Observable.EveryUpdate()
				.Subscribe(_ => WalkSound())
				.AddTo(this);
			
			ChangeHandObject(HandObjectType.Knife);
			
			// Marks the tile under the player one second after start.
			Observable.Timer(TimeSpan.FromSeconds(1))
				.Subscribe(_ => { UpdateUnderTile(); });

			// Emits whenever state differs from its value on the previous frame. Buffer with a
			// throttled copy of the same stream groups changes until 10 seconds pass without one.
			// If the last state in that group is Idle, an idle animation plays at once and again
			// every 10 seconds until the next change; Skip(1) drops the current value that
			// ObserveEveryValueChanged emits on subscribe. Example: Walking turns Idle at t=0, so
			// animations play at t=10, 20, 30 and so on.
			var stateChanged = this.ObserveEveryValueChanged(p => p.state);
			stateChanged
				.Buffer(stateChanged.Throttle(TimeSpan.FromSeconds(10)))
				.Where(states => states.Last() == PlayerState.Idle)
				.Subscribe(_ =>
				{
					Observable.Interval(TimeSpan.FromSeconds(10))
						.TakeUntil(stateChanged.Skip(1))
						.Subscribe(__ => { PlayRandomIdleAnim(); })
						.AddTo(this);

					PlayRandomIdleAnim();
				}).AddTo(this);
		}
		
		/// <summary>
		/// Input is ignored unless Idle and not over UI. Touch wins over mouse, and both feed the
		/// same handlers: a press may start a box push, holding extends the path, and release runs
		/// it.
		/// </summary>
		private void Update()
		{
			if (state != PlayerState.Idle)
				return;
			
			if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
				return;

			// Mobile input
			if (Input.touchCount > 0)
			{
				// Only the first finger is read.
				var touch = Input.GetTouch(0);

				switch (touch.phase)
				{
					case TouchPhase.Began: 
						InputBegan(touch.position); 
						break;
					case TouchPhase.Moved: 
					case TouchPhase.Stationary: 
						InputUpdate(touch.position);
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled: 
						InputEnd(touch.position); 
						break;
				}
			}
			
			// Mouse input
			else 
			{
				if(Input.GetMouseButtonDown(0))
					InputBegan(Input.mousePosition);
				if(Input.GetMouseButton(0))
					InputUpdate(Input.mousePosition); 
				if(Input.GetMouseButtonUp(0))
					InputEnd(Input.mousePosition);
			}
		}

		/// <summary>
		/// Range with ints excludes the upper bound, so the type is 0, 1 or 2, matching LookLeft,
		/// LookRight and Smoke in SpecialIdleType; NoBullets (3) is never picked here.
		/// </summary>
		private void PlayRandomIdleAnim()
		{
			anim.SetTrigger(AnimKeys.alternativeIdle);
			anim.SetInteger(AnimKeys.alternativeIdleType, UnityEngine.Random.Range(0, 3));
		}
		
		/// <summary>
		/// Hides the old marker before showing the new one, so at most one under-player marker is
		/// shown; GetTile may return null and both steps allow for it.
		/// </summary>
		private void UpdateUnderTile()
		{
			if(underTile != null)
				underTile.Hide();
			
			underTile = GetTile();
			
			if(underTile != null)
				underTile.ShowWithAnimation(Tile.Animation.Default);
		}

		/// <summary>
		/// Hides the previous object before showing the new one. An unknown value logs an error and
		/// leaves the current object visible.
		/// </summary>
		private void ChangeHandObject(HandObjectType handObject)
		{
			GameObject newHand;
			
			switch (handObject)
			{
				case HandObjectType.SmokePipe: 
					newHand = smokingPipe; 
					break;
				case HandObjectType.Stone: 
					newHand = stone; 
					break;
				case HandObjectType.Pistol: 
					newHand = pistol; 
					break;
				case HandObjectType.Bandage: 
					newHand = bandage; 
					break;
				case HandObjectType.Bottle: 
					newHand = bottle; 
					break;
				case HandObjectType.Flask: 
					newHand = flask; 
					break;
				case HandObjectType.Knife: 
					newHand = knife; 
					break;
				default:
					Debug.LogError(new ArgumentOutOfRangeException(nameof(handObject))); 
					return;
			}

			if (currentHandObject) 
				currentHandObject.SetActive(false);

			currentHandObject = newHand;
			newHand.SetActive(true);
		}

		/// <summary>
		/// After the base death logic, the death clip restarts from its beginning and state becomes
		/// Dead, so input stops. Disposing actionCancelation halts any walk or push in progress,
		/// and both targets are released. Root motion is enabled so the death animation moves the
		/// body. A zombie killer is turned to face.
		/// </summary>
		public override void Die(GameObject origin)
		{
			base.Die(origin);
			
			dieClip.Play();
			dieClip.time = 0;
			state = PlayerState.Dead;

			actionCancelation?.Dispose();
			firstInteractable = secondInteractable = null;
			
			anim.SetBool(AnimKeys.isDead, true); 
			anim.SetTrigger(AnimKeys.onDie);
			anim.applyRootMotion = true;

			if (origin != null && origin.GetComponent<Zombie>())
				LookAtAnimated(origin.transform.position, 0.3f);
		}
		
		/// <summary>
		/// Same teardown as Die but with the gas death trigger and no death clip or facing; state
		/// is set to Dead last.
		/// </summary>
		public void DieByGas ()
		{
			base.Die(null);

			actionCancelation?.Dispose();
			firstInteractable = secondInteractable = null;
			
			anim.SetBool(AnimKeys.isDead, true); 
			anim.SetTrigger(AnimKeys.onDieByGas);
			anim.applyRootMotion = true;

			state = PlayerState.Dead;
		}

		/// <summary>
		/// Restores what OnStoreTurnData saved and puts the player back in an owned, Idle turn,
		/// which also clears isDead. A missing brickCount key makes the unboxing cast throw; the
		/// exception is logged and the remaining restore steps are skipped.
		/// </summary>
		protected override void OnRewindTurn(Hashtable hashtable)
		{
			try
			{
				base.OnRewindTurn(hashtable);
				
				brickCount = (int) hashtable["brickCount"];
				isMyTurn = true;
				state = PlayerState.Idle;

				ClearWaypoints();

				// Wait for tile to "find-it" again
				Observable.Timer(TimeSpan.FromSeconds(0.5f))
					.Subscribe(_ => { UpdateUnderTile(); })
					.AddTo(this);
				
				// Stops the death sound when rewinding to before a death.
				dieClip.Pause();
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		/// <summary>
		/// Adds brickCount to the turn snapshot the base class saves; OnRewindTurn reads it back.
		/// </summary>
		protected override void OnStoreTurnData(Hashtable hashtable)
		{
			base.OnStoreTurnData(hashtable);
			
			hashtable["brickCount"] = brickCount;
		}
		/// <summary>
		/// A press only starts a box push: the pressed tile must neighbour the player's tile and
		/// hold a BoxDraggable. Outside the player's turn, the enemies' turn must be skipped first,
		/// otherwise the press is ignored. EndTurn runs when the push observable emits, which
		/// happens on a completed push and also on a cancelled one, unless the player died
		/// meanwhile.
		/// </summary>
		private void InputBegan(Vector2 screenPos)
		{
			var inputTile = Tile.FromScreenPoint(screenPos, null);
			// PUSH BOX
			if (inputTile != null && 
			    inputTile.HasNeighbor(GetTile()) && 
			    inputTile.TryGetObject(out BoxDraggable box))
			{
				if (!isMyTurn && !GameManager.instance.SkipEnemiesTurn())
					return;
				
				LookAtAnimated(box.transform.position, 0.3f);
				
				actionCancelation = MoveBoxObservable(box)
					.Subscribe(_ =>
					{
						if(!isDead)
							EndTurn();
					})
					.AddTo(this);
			}
		}

		/// <summary>
		/// Grows or shrinks the path with the tile under the pointer each frame the button or
		/// finger is held. Moving back onto the second-to-last tile removes the last one, so
		/// backtracking undoes the path.
		/// </summary>
		private void InputUpdate(Vector2 screenPos)
		{
			var ray = camera.ScreenPointToRay(screenPos);

			if (Physics.Raycast(ray, out var hit, float.PositiveInfinity, waypointMask))
			{
				var currentTile = hit.collider.GetComponent<Tile>();

				if (currentTile != null)
				{
					// First waypoint must be close
					if (waypointList.Count == 0)
					{
						var distance = Vector3.Distance(currentTile.position, transform.position);
                    
						if(distance < 0.5f)
							AddWaypoint(currentTile);
					}
					else
					{
						var lastTile = waypointList[waypointList.Count - 1];
						
						if (waypointList.Count > 1 && waypointList[waypointList.Count - 2] == currentTile)
						{
							RemoveWaypoint(lastTile);
						}
						else if (!waypointList.Contains(currentTile) && 
						         lastTile.HasNeighbor(currentTile) && 
						         !Entity.HasWall(lastTile.position, currentTile.position))
						{
							// A zombie on the tile takes precedence over any other interactable
							// there.
							var interactable = currentTile.GetZombie() ?? currentTile.GetInteractable();
							
							// Similar to Dragon's Dogma action points, only 2 interactions are allowed
							if (firstInteractable == null || secondInteractable == null)
							{
								// A tile is refused only if it holds something already used that
								// cannot be entered.
								bool isValidToJoinTile;
								
								// Validate if the tile is empty, still interactable or can be joined
								if(interactable == null || !interactable.alreadyInteracted || interactable.canJoinTile)
									isValidToJoinTile = true;
								else
									isValidToJoinTile = false;

								// When the first target is a non-zombie that cannot be joined,
								// neither branch below adds a tile, so the path stops on that
								// object.
								if (isValidToJoinTile)
								{
									// Check if the first interactable is a zombie and if we are not rewriting it
									if (firstInteractable == null || firstInteractable is Zombie)
									{
										if (CanAddWaypoint(currentTile))
											AddWaypoint(currentTile);
									}
									else if (firstInteractable != null && firstInteractable.canJoinTile)
									{
										if (CanAddWaypoint(currentTile))
										{
											// Going past a joinable non-zombie target releases it,
											// hiding its icon, so AddWaypoint can claim a later
											// tile's interactable as the first target.
											firstInteractable.ShowInteractIcon(false);
											firstInteractable = null;
											AddWaypoint(currentTile);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// A path of zero or one tile, the player's own, is discarded. Otherwise the turn is saved
		/// so it can be rewound, then the action runs. ClearWaypoints must follow Subscribe,
		/// because Observable.Create runs its body on subscribe and copies tile positions out of
		/// waypointList there.
		/// </summary>
		private void InputEnd(Vector2 screenPos)
		{
			if (waypointList.Count <= 1)
			{
				ClearWaypoints();
			}
			else
			{
				// The walk runs only if the enemies' turn could be skipped, as for a box push.
				var enemiesTurnSkipped = isMyTurn || GameManager.instance.SkipEnemiesTurn();
				
				if (enemiesTurnSkipped && !isDead)
				{
					GameManager.instance.SaveTurn();
					
					actionCancelation = RunWaypointActionsObservable()
						.Subscribe(_ =>
						{
							EndTurn();
						})
						.AddTo(this);
				}

				ClearWaypoints();
			}
		}
		
		/// <summary>
		/// Marks the tile with the combo look once a zombie is the first target, otherwise as
		/// selected. An unused interactable on it takes the first free slot; the second slot only
		/// takes zombies, bricks or collectables different from the first.
		/// </summary>
		private void AddWaypoint(Tile tile)
		{
			isCreatingWalkPath = true;
			
			waypointList.Add(tile);
			
			if (firstInteractable is Zombie)
				tile.SetAnimation(Tile.Animation.Combo);
			else
				tile.SetAnimation(Tile.Animation.Selected);
				
			tile.Show();

			if (tile.TryGetInteractable(out IInteractable interactable) && 
			    !interactable.alreadyInteracted)
			{
				if (firstInteractable == null)
				{
					firstInteractable = interactable;
					interactable.ShowInteractIcon(true);
				}
				else if (secondInteractable == null && 
				         interactable != firstInteractable && 
				         IsValidForSecondInteraction(interactable))
				{
					secondInteractable = interactable;
					interactable.ShowInteractIcon(true);
				}
			}
		}

		private bool CanAddWaypoint(Tile tile)
		{
			// Only allow adding waypoints if the first interactable is a zombie,
			// because the player cannot have two zombies, but can have one or
			// more non-interactable tiles between
			var firstZombie = firstInteractable as Zombie;
			
			if (firstZombie != null && secondInteractable == null)
			{
				// FindIndex gives -1 if no path tile holds that zombie, and Skip(-1) then counts
				// the whole path.
				var firstZombieIndex = waypointList.FindIndex(t => t.GetZombie() == firstZombie);

				// Get the distance form the zombie
				var toZombieWalkPathLength = waypointList.Skip(firstZombieIndex).Count();

				// If not a zombie or a valid interactable
				bool IsValidForJoin = true;
				if (tile.TryGetInteractable(out var nextInteractable))
				{
					IsValidForJoin = nextInteractable.canJoinTile || IsValidForSecondInteraction(nextInteractable);
				}
				
				// Example with the limit at 2 and the zombie at index 3 of a 4-tile path: count 1,
				// allowed; at 5 tiles count 2, allowed; at 6 tiles count 3, refused.
				return toZombieWalkPathLength <= secondTargetMaxDistance && IsValidForJoin;
			}
			
			return true;
		}

		/// <summary>
		/// Types allowed in the second slot, and the types CanAddWaypoint lets the path enter after
		/// a zombie besides joinable ones.
		/// </summary>
		private bool IsValidForSecondInteraction(IInteractable interactable)
		{
			return interactable is Zombie || interactable is Brick || interactable is Collectable;
		}

		/// <summary>
		/// Undoes the last tile when backtracking: frees any slot its interactable held, hides its
		/// icon and the tile. It is called only when the path has at least two tiles, so Last()
		/// still has an element. If both slots are now empty and the new last tile holds an unused
		/// interactable, that one becomes the first target again.
		/// </summary>
		private void RemoveWaypoint(Tile tile)
		{
			if(tile.TryGetInteractable(out IInteractable interactable))
			{
				if (interactable == firstInteractable)
					firstInteractable = null;
				if (interactable == secondInteractable)
					secondInteractable = null;

				interactable.ShowInteractIcon(false);
			}

			tile.Hide();
			
			waypointList.Remove(tile);

			if (firstInteractable == null && secondInteractable == null
			    && waypointList.Last().TryGetInteractable(out var lastTileInteractable) 
			    && !lastTileInteractable.alreadyInteracted)
			{
				firstInteractable = lastTileInteractable;
				lastTileInteractable.ShowInteractIcon(true);
			}
		}

		/// <summary>
		/// Hides path tiles one by one, tile i after i × 0.03 s, so a 10-tile path finishes at 0.27
		/// s. The list is emptied at once, which is fine because each timer captured its own tile.
		/// The under-player tile gets its default look back.
		/// </summary>
		private void ClearWaypoints()
		{
			isCreatingWalkPath = false;

			for (int i = 0; i < waypointList.Count; i++)
			{
				var tile = waypointList[i];
				var delay = TimeSpan.FromSeconds(i * 0.03f);

				Observable.Timer(delay)
					.Subscribe(_ => tile.Hide())
					.AddTo(this);
			}

			(underTile ?? GetTile()).UseDefaultAnimation();
			
			waypointList.Clear();
		}	

		/// <summary>
		/// Turns the finished path into one action chain, chosen by which slots are filled. With
		/// two targets, it walks up to the first zombie, stabs it without stepping on, walks on,
		/// then attacks or interacts with the second. With one target, it walks up to it and
		/// attacks or interacts. With none, it walks the whole path. Icons are hidden first.
		/// </summary>
		private IObservable<Unit> RunWaypointActionsObservable()
		{
			return Observable.Create<Unit>(observer =>
			{
				if (firstInteractable != null)
					firstInteractable.ShowInteractIcon(false);
				if (secondInteractable != null)
					secondInteractable.ShowInteractIcon(false);
				
				// Walking and attack a zombie twice (with cinematic)
				if (firstInteractable != null && secondInteractable != null)
				{
					// In this branch the first target is used as a zombie.
					var firstZombie = (Zombie) firstInteractable;
					
					// Tiles before the zombie's tile, so the player stops beside it. Example: path
					// [P, A, Z, B, C] with the zombie on Z gives [P, A], length 2.
					var firstPath = waypointList
						.TakeWhile(tile => tile.GetInteractable<Zombie>() != firstZombie)
						.Select(tile => tile.position)
						.ToArray();
					
					// Same example: a joinable second target gives Skip(2) and Take(3), so [Z, B,
					// C] and the player ends on C. Otherwise Skip(1) and Take(3) give [A, Z, B],
					// stopping beside C, where the player, still on A after the stab, starts.
					var secondPath = waypointList
						.Skip(secondInteractable.canJoinTile ? firstPath.Length : firstPath.Length - 1)
						.Take(waypointList.Count - firstPath.Length)
						.Select(tile => tile.position)
						.ToArray();
					
					// Holds the slow-motion binding and the chain, so disposing the subscription
					// ends both.
					var c = new CompositeDisposable();

					// Animation events named timescale carry a number that sets Time.timeScale and
					// the audio pitch during the cinematic. The second zombie attack resets both
					// to 1 and drops the binding.
					var slowmotionBind = commandsFromAnimation.OnCommandReceivedAsObservable("timescale")
						.Select(args => float.Parse(args[0]))
						.Do(scale => audioSource.pitch = scale)
						.Subscribe(scale => Time.timeScale = scale)
						.AddTo(c);
					
					MovePathObservable(firstPath)
						.ContinueWith(_ => AttackSimpleStab(firstZombie, false))
						.ContinueWith(_ => MovePathObservable(secondPath))
						.ContinueWith(_ =>
						{
							if (secondInteractable is Zombie secondZombie)
							{
								cinematicModule.BeginCinematic(secondZombie);
								
								// A stunned zombie gets the simple stab, any other the combo.
								return (secondZombie.isStunned ? AttackSimpleStab(secondZombie) : AttackComboStab(secondZombie))
									.Do(__ =>
									{
										cinematicModule.EndCinematicCamera();
										slowmotionBind.Dispose();
										Time.timeScale = 1;
										audioSource.pitch = 1;
									});
							}
							else
							{
								// A non-zombie second target is interacted with, without a
								// cinematic.
								return secondInteractable.InteractObservable();
							}
						})
						.Subscribe(observer)
						.AddTo(c);

					return c;
				}
				
				// Walking and attack a zombie once
				else if (firstInteractable != null)
				{
					if (firstInteractable is Zombie && !firstInteractable.alreadyInteracted)
					{
						var zombie = (Zombie) firstInteractable;
						// The walk takes only the tiles before the zombie's index, ending beside
						// it; the attack is the simple stab if it is stunned, otherwise a 50/50
						// pick.
						var zombieIndex = waypointList.FindIndex(t => t.GetInteractable<Zombie>() == zombie);

						var zombiePath = waypointList
							.Take(zombieIndex)
							.Select(t => t.position)
							.ToArray();

						return MovePathObservable(zombiePath)
							.ContinueWith(_ =>
								zombie.isStunned ? 
									AttackSimpleStab(zombie) : 
									AttackRandomAnimation(zombie))
							.Subscribe(observer);
					}

					// Joinable targets are walked onto and others are stopped short of, so a
					// 4-tile path walks 4 points or 3.
					var canJoinTile = firstInteractable.canJoinTile;
					var path = waypointList
						.Take(canJoinTile ? waypointList.Count : waypointList.Count - 1)
						.Select(tile => tile.position)
						.ToArray();

					var walkObservable = MovePathObservable(path);

					// An already used target is only walked to.
					if (!firstInteractable.alreadyInteracted)
						walkObservable = walkObservable.ContinueWith(_ => firstInteractable.InteractObservable());
					
					return walkObservable.Subscribe(observer);
				}
				
				// Only walking
				else
				{
					var path = waypointList.Select(tile => tile.position).ToArray();
					return MovePathObservable(path).Subscribe(observer);
				}
			});
		}
		
		/// <summary>
		/// Gives the turn back to the player so InputBegan and InputEnd may act without skipping
		/// the enemies' turn.
		/// </summary>
		public void BeginTurn()
		{
			isMyTurn = true;
			
			OnBeginTurn?.Invoke();
		}

		/// <summary>
		/// Hands the turn away, returns to Idle and re-marks the tile under the player. Listeners
		/// are notified while the targets are still set, and both are released afterwards with
		/// their icons hidden.
		/// </summary>
		public void EndTurn()
		{
			isMyTurn = false;
			state = PlayerState.Idle;
			UpdateUnderTile();
			
			OnEndTurn?.Invoke();

			if (firstInteractable != null)
			{
				firstInteractable.ShowInteractIcon(false);
				firstInteractable = null;
			}

			if (secondInteractable != null)
			{
				secondInteractable.ShowInteractIcon(false);
				secondInteractable = null;
			}
		}
		/// <summary>
		/// Plays at most one footstep every 0.3 s while walking, choosing the ground clip just
		/// before each step. The timer keeps growing while idle, so the first step after starting
		/// plays at once.
		/// </summary>
		private void WalkSound()
		{
			walkingSoundWaitTimer += Time.deltaTime;

			if (state != PlayerState.Walking || walkingSoundWaitTimer < 0.3f || isDead)
				return;
			
			// Update sound to match ground type
			CheckGroundSound();

			walkClip.audioSource = walkAudioSource;
			walkClip.Play();
			
			walkingSoundWaitTimer = 0;
		}

		/// <summary>
		/// Casts down from one unit above the player against layer 15 only. Default and Concrete
		/// share the default clip, an unlisted GroundSoundType throws, and a miss or a collider
		/// without GroundSound clears the override.
		/// </summary>
		private void CheckGroundSound()
		{
			// Raycast down to find the sound type of the ground
			AudioSystem.AudioGroup group = null;
			if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out var hit, float.MaxValue, 1 << 15))
			{
				var groundSound = hit.collider.GetComponent<AudioSystem.Ground.GroundSound>();
				if (groundSound != null)
				{
					switch (groundSound.soundType)
					{
						case AudioSystem.Ground.GroundSoundType.Default:
						case AudioSystem.Ground.GroundSoundType.Concrete:
							group = defaultWalkSound;
							break;
						case AudioSystem.Ground.GroundSoundType.Grass:
							group = grassWalkSound;
							break;
						case AudioSystem.Ground.GroundSoundType.Metal:
							group = metalWalkSound;
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			m_walkClipOverride = group;
		}


		/// <summary>
		/// Moves the transform through each point in turn at constant speed and raises OnMoveTile
		/// on reaching each one. walkType is the point count minus two, so two points give 0. Speed
		/// scales with steps: ×1.1 for 2, ×1.2 for 3, ×1.3 for 4 or more. For example, walkSpeed 3
		/// over 5 points (4 steps) gives 3.9 units per second. Root motion is off during the walk
		/// and back on at the end.
		/// </summary>
		private IEnumerator MovePathRoutine(Vector3[] path)
		{
			OnBeginMove?.Invoke();
			
			anim.SetTrigger(AnimKeys.onWalk);
			anim.SetBool(AnimKeys.isWalking, true);
			anim.SetInteger(AnimKeys.walkType, path.Length - 2);
			anim.applyRootMotion = false;
			
			var speed = walkSpeed;
			
			var pLen = path.Length - 1;
			if (pLen == 2)
			{
				speed *= 1.1f;
			}
			else if (pLen == 3)
			{
				speed *= 1.2f;
			}
			else if (pLen >= 4)
			{
				speed *= 1.3f;
			}

			for(int i = 0; i < path.Length; i++)
			{
				// If the player just did the first move and there's more than one move left
				if (path.Length > i + 1 && !isDead)
				{
					// While at least one more point follows, a 0.3 s turn toward it starts; every
					// turn but the first waits 0.15 s.
					var euler = GetEuler(path[i], path[i + 1]);

					var tween = transform.DORotate(euler, 0.3f);

					// When the player line the first move, we want to wait
					if (i != 0)
						tween.SetDelay(0.15f);
				}
				
				var target = path[i];

				// Skip to the next move
				while (Vector3.Distance(transform.position, target) > .0f)
				{
					// MoveTowards never overshoots, so the loop ends once the position equals the
					// point exactly.
					transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);

					yield return null;
				}
				
				OnMoveTile?.Invoke();
			}

			anim.SetBool(AnimKeys.isWalking, false);
			anim.applyRootMotion = true;
		}

		/// <summary>
		/// Wraps MovePathRoutine as an observable that emits once and completes at the last point.
		/// Disposing the subscription stops the coroutine. Paths of 0 or 1 point complete at once
		/// with no state change. On subscribe the state becomes Walking and the under-tile marker
		/// is hidden; on completion the state returns to Idle and OnEndMove fires.
		/// </summary>
		public IObservable<Unit> MovePathObservable(Vector3[] path)
		{
			// Don't move if path is zero
			if (path.Length <= 1)
				return Observable.ReturnUnit();
			
			return Observable.Create<Unit>(observer =>
			{
				state = PlayerState.Walking;
				
				if (underTile != null)
				{
					underTile.Hide();
					underTile = null;
				}
				
				return Observable
					.FromCoroutine(() => MovePathRoutine(path), false)
					.DoOnCompleted(() =>
					{
						state = PlayerState.Idle;
						
						OnEndMove?.Invoke();
					})
					.Subscribe(observer);
			});
		}

		/// <summary>
		/// A straight two-point path from the current position, so it counts as a one-step walk at
		/// base speed.
		/// </summary>
		public IObservable<Unit> MoveLinearObservable(Vector3 target)
		{
			return MovePathObservable(new[] {transform.position, target});
		}

		/// <summary>
		/// Starts the coroutine directly, so state, the tile marker and OnEndMove are left
		/// untouched.
		/// </summary>
		public void MoveLinear(Vector3 target)
		{
			StartCoroutine(MovePathRoutine(new[] {transform.position, target}));
		}
		
		/// <summary>
		/// Turns at once, keeping only rotation about the vertical axis.
		/// </summary>
		public void LookAt(Vector3 target)
		{
			transform.eulerAngles = GetEuler(transform.position, target);
		}
		
		public void LookAtAnimated(Vector3 target, float duration = 0.3f)
		{
			var euler = GetEuler(transform.position, target);
			transform.DORotate(euler, duration);
		}

		/// <summary>
		/// Same turn as LookAtAnimated, but emits once the duration has passed, so a following step
		/// starts after the turn.
		/// </summary>
		public IObservable<Unit> LookAtAnimatedObservable(Vector3 target, float duration = 0.3f)
		{
			return Observable.Create<Unit>(observer =>
			{
				var euler = GetEuler(transform.position, target);
				transform.DORotate(euler, duration);
				
				return Observable
					.Timer(TimeSpan.FromSeconds(duration))
					.Select(_ => Unit.Default)
					.Subscribe(observer);
			});
		}

		/// <summary>
		/// Shared by walking, attacks and the LookAt methods. It returns the yaw facing from origin
		/// toward target, with pitch and roll zeroed.
		/// </summary>
		private Vector3 GetEuler(Vector3 origin, Vector3 target)
		{
			// Get direction from one tile to another
			Vector3 dir = target - origin;

			// Get a Euler angle to look towards the next tile
			var euler = Quaternion.LookRotation(dir).eulerAngles;
			
			// Make sure player don't rotate Y axis
			euler.z = euler.x = 0;

			return euler;
		}

		/// <summary>
		/// Kills the zombie at once with DieByStab. A stunned zombie gets an animation chosen by
		/// which side of it the player stands, from GetTargetRelativeDirection; otherwise a random
		/// index 0 or 1 plus the zombie type. The observable emits after the 2-second attack timer,
		/// then, if joinTile is set, after a step onto the zombie's tile. The zombie's particle
		/// plays on the first facadaParticle animation event.
		/// </summary>
		private IObservable<Unit> AttackSimpleStab(Zombie zombie, bool joinTile = true)
		{
			return Observable.Create<Unit>(observer =>
			{
				LookAtAnimated(zombie.transform.position, 0.3f);
				zombie.DieByStab();
				

				IObservable<Unit> attackObservable;
				if (zombie.isStunned)
				{
					var dir = GetTargetRelativeDirection(zombie.transform);
					anim.SetInteger(AnimKeys.stunnedZombieDirection, (int)dir);
					attackObservable = FireAttackAnimWithTimer(AnimKeys.AttackType.StunnedZombie);
				}
				else
				{
					var randomAttackIndex = UnityEngine.Random.Range(0, 2);
					var enemyType = (int)zombie.zombieType;
					anim.SetInteger(AnimKeys.attackIndex, randomAttackIndex);
					anim.SetInteger(AnimKeys.enemyType, enemyType);
					attackObservable = FireAttackAnimWithTimer(AnimKeys.AttackType.Simple);
				}

				if(joinTile)
					attackObservable = attackObservable.ContinueWith(_ => MoveLinearObservable(zombie.GetTile().position));

				var c = new CompositeDisposable();
				
				commandsFromAnimation
					.On("facadaParticle")
					.Take(1)
					.Subscribe(_ =>
						zombie.dieParticle.Play())
					.AddTo(c);
				
				attackObservable
					.Subscribe(observer)
					.AddTo(c);
				
				return c;
			});
		}
		
		private IObservable<Unit> AttackRandomAnimation(Zombie zombie)
		{
			// True for values above 0.5, so about half of the attacks are combos.
			var attackMethod = UnityEngine.Random.value > 0.5f;
				
			// Attack Animation = Next move
			if (attackMethod)
			{
				return AttackComboStab(zombie);
			}
			// Attack Animation = This Tile
			else
			{
				return AttackSimpleStab(zombie);
			}
		}

		/// <summary>
		/// Emits after timer seconds, default 2, whatever the clip's length.
		/// </summary>
		private IObservable<Unit> FireAttackAnimWithTimer(AnimKeys.AttackType attackType, float timer = 2)
		{
			return Observable.Create<Unit>(observer =>
			{
				anim.SetTrigger(AnimKeys.onAttack);
				anim.SetInteger(AnimKeys.attackType, (int) attackType);
				
				return Observable
					.Timer(TimeSpan.FromSeconds(timer))
					.AsUnitObservable()
					.Subscribe(observer);
			});
		}

		/// <summary>
		/// Collects the fall directions the zombie allows and picks one at random. The same
		/// ComboDirection value (0 Forward, 1 Backwards) goes to DieWithCombo and to the animator's
		/// attack index, so both animations agree. The observable emits after RunAttackAnim's 3
		/// seconds.
		/// </summary>
		private IObservable<Unit> AttackComboStab(Zombie zombie)
		{
			return Observable.Create<Unit>(observer =>
			{
				LookAtAnimated(zombie.transform.position, 0.3f);
				
				// Get possible combo directions
				var comboList = new List<AnimKeys.ComboDirection>();
				if(zombie.CanFallToDirection(Entities.Human.Direction.Forward))
					comboList.Add(AnimKeys.ComboDirection.Forward);
				if(zombie.CanFallToDirection(Entities.Human.Direction.Backward))
					comboList.Add(AnimKeys.ComboDirection.Backwards);
						
				// With no side to fall to, the zombie is stabbed where it stands
				if (comboList.Count == 0)
					return AttackSimpleStab(zombie).Subscribe(observer);
				
				// Choose a random index
				var comboDirectionIndex = UnityEngine.Random.Range(0, comboList.Count);
				var comboDirection = (int)comboList[comboDirectionIndex];
				
				// Run die animation and wait for effect signal				
				zombie.DieWithCombo(gameObject, comboDirection);

				var c = new CompositeDisposable();
				
				commandsFromAnimation
					.On("facadaParticle")
					.Take(1)
					.Subscribe(_ =>
						zombie.dieParticle.Play())
					.AddTo(c);
				
				RunAttackAnim((int)AnimKeys.AttackType.Combo, comboDirection).Subscribe(observer).AddTo(c);
				return c;
			});
		}
		
		/// <summary>
		/// Sets Attacking and emits after duration seconds without resetting state; in the path
		/// chain, EndTurn later returns it to Idle.
		/// </summary>
		[System.Obsolete]
		private IObservable<Unit> RunAttackAnim(int attackType, int attackIndex, float duration = 3f)
		{
			return Observable.Create<Unit>(observer =>
			{
				anim.SetTrigger(AnimKeys.onAttack);
				anim.SetInteger(AnimKeys.attackType, attackType);
				anim.SetInteger(AnimKeys.attackIndex, attackIndex);
				
				state = PlayerState.Attacking;

				return Observable
					.Timer(TimeSpan.FromSeconds(duration))
						.AsUnitObservable()
						.Subscribe(observer);
			});
		}

		/// <summary>
		/// Needs at least one bullet across both inventories. Without ammo, it shows the no-ammo
		/// idle and a notice at most once every 5 seconds and keeps the turn. With ammo, it gives
		/// up the turn, equips the pistol and waits for a tile click. A tile without a living
		/// zombie cancels and restores Idle and the turn; a valid one turns toward the zombie,
		/// spends a bullet, kills it, flashes the muzzle object for 15 frames and ends the turn.
		/// The knife returns once the chain emits.
		/// </summary>
		public void UsePistol()
		{
			if (inventory.bullets + temporaryInventory.bullets <= 0)
			{
				if (Time.time - 5f > lastOutOfBulletAnimTime)
				{
					RunIdleAnimation(AnimKeys.SpecialIdleType.NoBullets);
					lastOutOfBulletAnimTime = Time.time;
					
					SimpleNotificationMenu.Show("No Ammo");
				}
				
				return;
			}
			
			isMyTurn = false;
			audioSource.PlayOneShot(equipPistolClip);
			anim.SetTrigger(AnimKeys.onAttack);
			anim.SetInteger(AnimKeys.attackType, (int)AnimKeys.AttackType.Ranged);
			anim.SetInteger(AnimKeys.attackIndex, (int)AnimKeys.RangedAttackType.Pistol);
			state = PlayerState.UsingRangedWeapon;
			
			ChangeHandObject(HandObjectType.Pistol);
			
			PrepareForRangedAttack()
				.ContinueWith((tile) =>
				{
					if (tile == null || !tile.TryGetObject<Zombie>(out var targetZombie) || targetZombie.isDead)
					{
						anim.SetTrigger(AnimKeys.onCancelAttack);
						state = PlayerState.Idle;
						isMyTurn = true;
						
						return Observable.ReturnUnit();
					}
					else
					{
						return LookAtAnimatedObservable(targetZombie.transform.position, 0.3f)
							.Do(_ =>
							{
								// Bullets in the temporary inventory are spent before those in the
								// main inventory.
								if (temporaryInventory.bullets > 0)
									temporaryInventory.bullets--;
								else
									inventory.bullets--;
								
								targetZombie.dieParticle.Play();
								
								audioSource.PlayOneShot(firePistolClip);
								targetZombie.DieByPistol();
								anim.SetTrigger(AnimKeys.onConfirmAttack);
								state = PlayerState.Idle;
								
								pistolSplash.SetActive(true);
								Observable.TimerFrame(15)
										.Subscribe(__ => pistolSplash.SetActive(false));

								EndTurn();
							});
					}
				})
				.Subscribe(_ => ChangeHandObject(HandObjectType.Knife));
		}

		public void UseBottle()
		{

		}
		
		/// <summary>
		/// Follows the same flow as UsePistol, except that it stuns instead of killing, spends a
		/// brick, accepts any zombie tile including dead ones, and schedules two sound groups at
		/// 0.6 s and 0.8 s to match the throw animation.
		/// </summary>
		public void UseBrick()
		{
			isMyTurn = false;
			
			anim.SetTrigger(AnimKeys.onAttack);
			anim.SetInteger(AnimKeys.attackType, (int)AnimKeys.AttackType.Ranged);
			anim.SetInteger(AnimKeys.attackIndex, (int)AnimKeys.RangedAttackType.Brick);
			state = PlayerState.UsingRangedWeapon;
			
			ChangeHandObject(HandObjectType.Stone);
			
			PrepareForRangedAttack()
				.ContinueWith((tile) =>
				{
					if (tile == null || !tile.TryGetObject<Zombie>(out var targetZombie))
					{
						anim.SetTrigger(AnimKeys.onCancelAttack);
						state = PlayerState.Idle;
						isMyTurn = true;
						
						return Observable.ReturnUnit();
					}
					else
					{
						return LookAtAnimatedObservable(tile.transform.position, 0.3f)
							.Do(_ =>
							{
								// Timers for audio to sync with animation
								Observable.Timer(TimeSpan.FromSeconds(0.6f))
									.Subscribe(__ => audioSystem.PlayGroup("atirar objeto"));
								Observable.Timer(TimeSpan.FromSeconds(0.8f))
									.Subscribe(__ => audioSystem.PlayGroup("impacto tijolo"));
								
								brickCount--;
								
								anim.SetTrigger(AnimKeys.onConfirmAttack);
								targetZombie.Stun();
								state = PlayerState.Idle;

								EndTurn();
							});
					}
				})
				.Subscribe(_ => ChangeHandObject(HandObjectType.Knife))
				.AddTo(this);
		}
		
		private IObservable<Tile> PrepareForRangedAttack()
		{
			return Observable.Create<Tile>(observer =>
			{
				// Candidates are living zombies with no wall between the player's head and theirs,
				// found by scanning every Zombie in the scene.
				var validTiles = FindObjectsOfType<Zombie> ()
					.Where(zombie => 
						!zombie.isDead && 
						!HasWall(bodyParts.head.position, zombie.bodyParts.head.position))
					.Select(zombie => zombie.GetTile())
					.ToArray();
				
				// Player must look towards the closest target to make animation logic work
				if (validTiles.Length > 0)
				{
					var closestTile = validTiles
						.OrderBy(tile => Vector3.Distance(transform.position, tile.position))
						.First();

					LookAtAnimated(closestTile.position, 0.3f);
				}
				
				validTiles.ForEach(tile =>
				{
					tile.ShowWithAnimation(Tile.Animation.Target);
				});

				// Takes the first click only, emits the clicked tile if it is a candidate and null
				// otherwise, then hides the highlights on completion. With no candidates, every
				// click yields null.
				return OnClickOnTileAsObservable()
					.First()
					.DoOnCompleted(() => validTiles.ForEach(tile => tile.Hide()))
					.Select(tile => validTiles.Contains(tile) ? tile : null)
					.Subscribe(observer);
			});
		}

		/// <summary>
		/// Offers tiles beyond the box (forward) and behind the player (backward) along the
		/// player-to-box direction, all shown as arrows. While waiting for a click, the run of
		/// tiles from the near end up to the hovered one is marked Selected. On click, a hovered
		/// tile outside the offer cancels and emits one Unit; an offered tile tweens box and player
		/// together and emits once on completion.
		/// </summary>
		public IObservable<Unit> MoveBoxObservable(BoxDraggable box)
		{
			return Observable.Create<Unit>(observer =>
			{
				var boxTile = box.GetTile();
				var playerTile = GetTile();
				
				var directionToBox = (boxTile.position - playerTile.position).normalized;
				var forwardAvailableTiles = boxTile.GetSequencialValidTiles(directionToBox);
				var backwardAvailableTiles = playerTile.GetSequencialValidTiles(-directionToBox);
				var allAvailableTiles = forwardAvailableTiles.Concat(backwardAvailableTiles).ToArray();
				
				playerTile.Hide();

				foreach (var tile in forwardAvailableTiles)
				{
					tile.SetDirection(box.transform.position - transform.position);					
				}
				
				foreach (var tile in backwardAvailableTiles)
				{
					tile.SetDirection(-(box.transform.position - transform.position));
				}
				
				foreach (var tile in allAvailableTiles)
				{
					tile.ShowWithAnimation(Tile.Animation.Arrow);			
				}

				state = PlayerState.BeginMoveBox;
				anim.SetBool(AnimKeys.isMovingBox, true);
				anim.SetTrigger(AnimKeys.onInteract);
				anim.SetInteger(AnimKeys.interactionType, (int)AnimKeys.InteractionType.MoveBox);
				anim.applyRootMotion = false;
				
				// Returns the offered tiles from the near end through the target, or an empty
				// array if the target is not offered; a target at index 2 gives three tiles.
				Func<Tile, Tile[]> GetTilesUntilThisOne = targetTile =>
				{
					if (backwardAvailableTiles.Contains(targetTile))
					{
						var i = Array.FindIndex(backwardAvailableTiles, t => t == targetTile);
						return backwardAvailableTiles.Take(i + 1).ToArray();
					}
					else if (forwardAvailableTiles.Contains(targetTile))
					{
						var i = Array.FindIndex(forwardAvailableTiles, t => t == targetTile);
						return forwardAvailableTiles.Take(i + 1).ToArray();
					}

					return new Tile[0];
				};
				
				var markedTiles = new Tile[0];
				// DistinctUntilChanged re-marks tiles only when the hovered tile changes.
				// ContinueWith receives the last hovered tile once the click ends the EveryUpdate
				// stream.
				return Observable
					.EveryUpdate()
					.TakeUntil(OnClickOnTileAsObservable())
					.Select(_ =>
						Tile.FromScreenPoint((Input.touchCount == 0) ?
							(Vector2)Input.mousePosition :
							Input.GetTouch(0).position, null))
					.DistinctUntilChanged()
					.Do(tile =>
					{
						markedTiles.ForEach(t => t.SetAnimation(Tile.Animation.Arrow));
						
						markedTiles = GetTilesUntilThisOne(tile);
						
						markedTiles
							.ForEach(t => t.SetAnimation(Tile.Animation.Selected));
					})
					.ContinueWith(tile =>
					{
						if (tile == null || !allAvailableTiles.Contains(tile))
						{
							return Observable
								.ReturnUnit()
								.Do(_ => 
								{
									anim.SetFloat(AnimKeys.boxMoveDirection, 0);
									anim.SetBool(AnimKeys.isMovingBox, false);
									
									box.ShowInteractIcon(false);
									allAvailableTiles.ForEach(t => t.Hide());

									state = PlayerState.Idle;
								});
						}
						
						return Observable.Create<Unit>(secondObserver =>
						{
							state = PlayerState.MovingBox;
							
							// Player at P and box at B = P + d. Choosing the forward tile B + d
							// puts the box there and the player on B. Choosing the backward tile P
							// − d moves both one tile toward the box, so the box lands on P and
							// the player on P − d.
							Vector3 coordinates = tile.transform.position, playerEnd = tile.transform.position - directionToBox;

							coordinates.y = box.transform.position.y;
							
							if (backwardAvailableTiles.Contains(tile))
							{
								coordinates += directionToBox;
								playerEnd += directionToBox;
							}
							
							anim.SetFloat(AnimKeys.boxMoveDirection, forwardAvailableTiles.Contains(tile) ? 1 : -1);
							anim.SetBool(AnimKeys.isMovingBox, true);
							
							box.EmitInteractionEvent();
							box.BeginDrag();
							
							// With SetSpeedBased, walkSpeed is units per second. Box and player
							// move by the same offset, so they arrive together.
							var boxTween = box.transform
								.DOMove(coordinates, walkSpeed)
								.SetEase(Ease.Flash)
								.SetSpeedBased();
							
							var playerTween = transform
								.DOMove(playerEnd, walkSpeed)
								.SetEase(Ease.Flash)
								.SetSpeedBased()
								.OnKill(() =>
								{
									box.ShowInteractIcon(false);
									box.EndDrag();
								})
								.OnUpdate(() => OnMoveTile?.Invoke())
								.OnComplete(() =>
								{
									anim.SetFloat(AnimKeys.boxMoveDirection, 0);
									anim.SetBool(AnimKeys.isMovingBox, false);
									
									allAvailableTiles.ForEach(t => t.Hide());
									state = PlayerState.Idle;
									
									secondObserver.OnNext(Unit.Default);
									secondObserver.OnCompleted();
								});

							// Disposal stops both tweens and hides the offered tiles, as on Die.
							return Disposable.Create(() =>
							{
								boxTween.Kill();
								playerTween.Kill();
								allAvailableTiles.ForEach(t => t.Hide());
							});
						});
					})
					.Subscribe(observer);
			});
		}

		/// <summary>
		/// Reuses the alternative idle trigger with a SpecialIdleType value, for example NoBullets
		/// from UsePistol.
		/// </summary>
		private void RunIdleAnimation(AnimKeys.SpecialIdleType idleType)
		{
			anim.SetTrigger(AnimKeys.alternativeIdle);
			anim.SetInteger(AnimKeys.alternativeIdleType, (int)idleType);
		}
		
		private IObservable<Tile> OnClickOnTileAsObservable()
		{
			// On each frame with a mouse release or touch end, while no UI object is selected,
			// emits the tile under the pointer or null when the ray hits none. The one-frame
			// subscription delay keeps a release in the subscribing frame from counting.
			return this.UpdateAsObservable()
				.DelayFrameSubscription(1)
				.Where(_ =>
					EventSystem.current.currentSelectedGameObject == null && 
					(Input.GetMouseButtonUp(0) || 
					(Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)))
				.Select(_ =>
					Input.touchCount > 0 ? 
					Input.GetTouch(0).position : 
					(Vector2)Input.mousePosition)
				.Select(inputPos =>
				{
					var ray = camera.ScreenPointToRay(inputPos);
					if (Physics.Raycast(ray, out var hit, float.PositiveInfinity, waypointMask))
					{
						var tile = hit.collider.GetComponent<Tile>();
						return tile;
					}

					return null;
				});
		}
		
		/*         Events         */

		public IObservable<Unit> OnBeginTurnAsObservable()
		{
			// Each wrapper adds a handler on subscribe and removes it on dispose.
			return Observable.FromEvent(e => OnBeginTurn += e, e => OnBeginTurn -= e);
		}
		
		public IObservable<Unit> OnEndTurnAsObservable()
		{
			return Observable.FromEvent(e => OnEndTurn += e, e => OnEndTurn -= e);
		}
		
		public IObservable<Unit> OnBeginMoveAsObservable()
		{
			return Observable.FromEvent(e => OnBeginMove += e, e => OnBeginMove -= e);
		}
		
		public IObservable<Unit> OnMoveTileObservable()
		{
			return Observable.FromEvent(e => OnMoveTile += e, e => OnMoveTile -= e);
		}
		
		public IObservable<Unit> OnEndMoveAsObservable()
		{
			return Observable.FromEvent(e => OnEndMove += e, e => OnEndMove -= e);
		}
		
		/*         Helper Functions         */

		public TargetRelativeDirection GetTargetRelativeDirection(Transform target)
		{
			// Rounds the dot product of the direction toward the target with the target's facing:
			// 1 means the player is behind it, -1 in front of it. For 0 the direction is turned
			// 90° about Y and tested again, 1 meaning Right and -1 Left. Example: a target at
			// (0,0,1) facing +Z, seen from the origin, gives dir (0,0,1), dot 1 and BackToYou.
			var dir = (target.position - position).normalized;
			var dot = Mathf.RoundToInt(Vector3.Dot(dir, target.forward));
			
			// In front of or in the back
			switch (dot)
			{
				// On a side, checked below
				case 0:
					break;
						
				// In the back
				case 1:
					return TargetRelativeDirection.BackToYou;
				case -1:
					return TargetRelativeDirection.FrontToYou;
			
				default: 
					throw new Exception("Não foi possivel calcular uma direcao apropriada para o Vector.Dot de: " + dot);
			}

			// Remaining are the left or right
			var turnedDir = Quaternion.AngleAxis(90, Vector3.up) * dir;
			var turnedDot = Mathf.RoundToInt(Vector3.Dot(turnedDir, target.forward));
			switch (turnedDot)
			{
				case 1: return TargetRelativeDirection.Right;
				case -1: return TargetRelativeDirection.Left;
				default: throw new Exception("Não foi possivel calcular uma direcao apropriada para o Vector.Dot de: " + turnedDot);
			}
		}
		
		/// <summary>
		/// Animator parameter hashes computed once, so animator calls avoid hashing strings every
		/// time.
		/// </summary>
		public static class AnimKeys
		{
			public static readonly int onWalk = Animator.StringToHash("on_walk");
			public static readonly int isWalking = Animator.StringToHash("is_walking"); 
			public static readonly int walkType = Animator.StringToHash("walk_type");
			
			public static readonly int isMovingBox = Animator.StringToHash("box_is_moving");
			public static readonly int boxMoveDirection = Animator.StringToHash("box_move_dir");
			
			public static readonly int alternativeIdleType = Animator.StringToHash("idle_alternative_type");
			public static readonly int alternativeIdle = Animator.StringToHash("idle_on_alternative");
            
			public static readonly int attackType = Animator.StringToHash("attack_type");
			public static readonly int attackIndex = Animator.StringToHash("attack_index");
			public static readonly int onAttack = Animator.StringToHash("on_attack");
			public static readonly int onConfirmAttack = Animator.StringToHash("attack_continue");
			public static readonly int onCancelAttack = Animator.StringToHash("attack_cancel");
			public static readonly int stunnedZombieDirection = Animator.StringToHash("stunned_zombie_direction");
			
			public static readonly int enemyType = Animator.StringToHash("enemy_type");
			
			public static readonly int onDie = Animator.StringToHash("on_die");
			public static readonly int onDieByGas = Animator.StringToHash("on_die_by_gas");
			public static readonly int isDead = Animator.StringToHash("is_dead");

			public static readonly int onInteract = Animator.StringToHash("on_interact");
			public static readonly int interactionType = Animator.StringToHash("interaction_type");
			
			/// <summary>
			/// Values are cast to int for the animator and for Zombie.DieWithCombo, so their order
			/// matters to both.
			/// </summary>
			public enum ComboDirection
			{
				Forward,
				Backwards
			}
			
			public enum AttackType
			{
				Ranged,
				Combo,
				Simple,
				StunnedZombie
			}
			
			public enum RangedAttackType
			{
				Pistol,
				Brick,
				Bottle
			}
			
			public enum InteractionType
			{
				Lever,
				SearchItem,
				MoveBox
			}
			
			public enum SpecialIdleType
			{
				LookLeft,
				LookRight,
				Smoke,
				NoBullets
			}
		}
	}
