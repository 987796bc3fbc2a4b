/*
 * A one-time pickup that hands out money, a clue, extra life or bullets. Interaction marks it used
 * at once and plays the player's search animation. After 1.5 seconds it hides the icon and shine,
 * grants the reward through GiveReward (which plays sound and feedback through OnCollect) and
 * raises OnPlayerInteract. Use persists across plays through PlayerPrefs keyed by id: when a stage
 * completes after this item was used, the key is set to 1. On later loads reduceEarnings is on,
 * which cuts money to a tenth and turns a life reward into money.
 */
using System;
using AudioSystem;
using DG.Tweening;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Zenject;
using Random = UnityEngine.Random;

[RequireComponent(typeof(BoxCollider))]
public class Collectable : Interactable
{
    public enum RewardType{
        Money,
        Clue,
        Life,
        Bullet
    }

    /// <summary>
    /// Key for the PlayerPrefs flag; GenerateNewID fills it with a fresh GUID.
    /// </summary>
    [SerializeField] string        id;
    [FormerlySerializedAs("customRewardType")][SerializeField]
    RewardType rewardType;

    /// <summary>
    /// ShowIf only changes what the Odin inspector shows; these values exist for every reward type.
    /// </summary>
    [ShowIf(nameof(isMoneyReward))]
    public int minCoins = 52;
    [ShowIf(nameof(isMoneyReward))]
    public int maxCoins = 64;
    [ShowIf(nameof(isLifeReward)), MinValue(1)]
    public int life     = 1;
    [ShowIf(nameof(isBulletReward))]
    public int bullets  = 1;

    [ShowIf(nameof(isClueReward))]
    public ClueFile       clueFile;

    [SerializeField] ParticleSystem moneyCollectionParticle;

    [FormerlySerializedAs("toDisable"), FormerlySerializedAs("shineObjectToDisable")]
    [Header("Interaction")] 
    public GameObject                brilhoGameObject;
    [FormerlySerializedAs("m_interactableIcon")]
    public GameObject                interactionIcon;
    [SerializeField]
    bool m_canJoinTile;

    Player player;
    TemporaryInventory temporaryInventory;
    bool reduceEarnings;

    Inventory      inventory;
    AudioManager audioSystem;

    
    public bool isMoneyReward   => rewardType == RewardType.Money;
    public bool isLifeReward    => rewardType == RewardType.Life;
    public bool isBulletReward  => rewardType == RewardType.Bullet;
    public bool isClueReward    => rewardType == RewardType.Clue;
    public override event Action OnPlayerInteract;
    public override bool canJoinTile => m_canJoinTile;


    void Awake()
    {
        // GetInt returns 0 for a key never set, so an item that was never saved gives full
        // earnings.
        reduceEarnings = PlayerPrefs.GetInt(id) == 1;
    }

    [Inject]
    public void Constructor(AudioManager audioSystem,
        Inventory inventory,
        TemporaryInventory temporaryInventory,
        Player player)
    {
        this.player = player;
        this.audioSystem          = audioSystem;
        this.inventory            = inventory;
        this.temporaryInventory   = temporaryInventory;
    }

    protected override void Start()
    {
        base.Start();

        if (isClueReward && clueFile == null)
        {
            Debug.LogError("Coleta de pista não pode estar com o arquivo de pista vazio", this);
        }

        // The handler stays registered on the game manager and writes the flag only if this item
        // was used by then.
        GameManager.instance.OnStageCompleted += () =>
        {
            if (alreadyInteracted)
                PlayerPrefs.SetInt(id, 1);
        };

        ShowInteractIcon(false);
    }

    protected override void Reset()
    {
        base.Reset();
        
        GetComponent<BoxCollider>().size = Vector3.one * 0.8f;
    }

    [Button]
    void GenerateNewID() => id = Guid.NewGuid().ToString();

    void OnCollect(RewardType rewardType)
    {
        switch (rewardType)
        {
            case RewardType.Money:
                PlayCoinsAnimation();
                audioSystem.PlayGroup("coleta moeda/vida");
                break;
            case RewardType.Clue:
                audioSystem.PlayGroup("coleta pista");
                ClueFoundMenu.Show(clueFile);
                break;
            case RewardType.Life:
                audioSystem.PlayGroup("coleta moeda/vida");
                LifeFoundMenu.Show(transform.position);
                break;
            case RewardType.Bullet:
                audioSystem.PlayGroup("coleta item");
                BulletFoundMenu.Show(transform.position);
                break;
        }
    }

    void PlayCoinsAnimation()
    {
        var instance = Instantiate(moneyCollectionParticle, transform);
        instance.Play();
    }


    public override IObservable<Unit> InteractObservable()
    {
        // Repeat interactions complete immediately with a single unit and give nothing.
        if (alreadyInteracted) return Observable.ReturnUnit();

        return Observable.Create<Unit>(observer =>
        {
            // Set at subscription, before the 1.5 second wait, so an interaction started during
            // the wait already sees the item as used.
            alreadyInteracted = true;

            player.anim.SetTrigger(Player.AnimKeys.onInteract);
            player.anim.SetInteger(Player.AnimKeys.interactionType, (int)Player.AnimKeys.InteractionType.SearchItem);
            player.LookAtAnimated(transform.position);

            return Observable
                .Timer(TimeSpan.FromSeconds(1.5))
                .AsUnitObservable()
                .Do(_ =>
                {
                    ShowInteractIcon(false);
                    if (brilhoGameObject != null) brilhoGameObject.SetActive(false);

                    // Once the saved flag is on, a life item pays reduced money instead of a life.
                    if (reduceEarnings && rewardType == RewardType.Life)
                        GiveReward(RewardType.Money);
                    else
                        GiveReward(rewardType);

                    OnPlayerInteract?.Invoke();
                })
                .Subscribe(observer);
        });
    }



    void GiveReward(RewardType rewardType)
    {
         switch (rewardType)
         {
             case RewardType.Money:
                 // The integer overload excludes the maximum, so with 52 and 64 the reward is 52
                 // to 63.
                 var reward = Random.Range(minCoins, maxCoins);
                 if (reduceEarnings)
                 {
                     // For example, 60 coins become 6 and 63 coins become 6 after rounding 6.3.
                     reward = Mathf.RoundToInt(reward * .1f);
                 }
                 temporaryInventory.money += reward;
                 // Plays the serialized particle in place; OnCollect also instantiates and plays a
                 // copy parented to this object.
                 moneyCollectionParticle.Play();
                 OnCollect(RewardType.Money);
                 break;
             case RewardType.Clue:
                 // The clue is recorded as the active scene's build index, not as the clue file.
                 temporaryInventory.clue = SceneManager.GetActiveScene().buildIndex;
                 OnCollect(RewardType.Clue);
                 break;
             case RewardType.Life:
                 // Life goes to the persistent inventory, while money, clue and bullets go to the
                 // temporary one.
                 inventory.life      += life;
                 OnCollect(RewardType.Life);
                 break;
             case RewardType.Bullet:
                 temporaryInventory.bullets += bullets;
                 OnCollect(RewardType.Bullet);
                 break;
             default:
                 // Reached only for a value outside the four enum members; it is logged, not
                 // thrown.
                 Debug.LogException(new ArgumentOutOfRangeException("rewardType"));
                 break;
         }
    }
    


    public override void ShowInteractIcon(bool state)
    {
        if (interactionIcon != null)
            interactionIcon.SetActive(!alreadyInteracted && state);
    }

    /// <summary>
    /// Wraps the event so each subscriber gets a unit per raise and is unsubscribed when disposed.
    /// </summary>
    public override IObservable<Unit> OnPlayerInteractAsObservable()
    {
        return Observable.FromEvent(
            e => OnPlayerInteract += e,
            e => OnPlayerInteract -= e
        );
    }

    /// <summary>
    /// Holds the same reward settings with the same inspector visibility, but has no clue option.
    /// </summary>
    [Serializable]
    public class RewardSetup
    {
        public RewardType rewardType;

        [ShowIf(nameof(isMoneyReward))]
        public int minCoins = 52;
        [ShowIf(nameof(isMoneyReward))]
        public int maxCoins = 64;
        [ShowIf(nameof(isLifeReward)), MinValue(1)]
        public int life     = 1;
        [ShowIf(nameof(isBulletReward))]
        public int bullets  = 1;

        bool isMoneyReward   => rewardType == RewardType.Money;
        bool isLifeReward    => rewardType == RewardType.Life;
        bool isBulletReward  => rewardType == RewardType.Bullet;
    }
}
