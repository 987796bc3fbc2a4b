/*
 * Drives the in-game HUD: it shows life, money and bullets as animated counters, enables the brick
 * and pistol buttons only when the player can act, and switches the camera to panorama mode while
 * a button is held. Zenject first injects the follow module, player and both inventories through
 * Constructor, and Start then wires UniRx streams that poll or observe those objects and push
 * changes into the UI. Every subscription is tied to this component with AddTo, so it ends when
 * the HUD is destroyed. Public fade methods let other code darken or clear the screen around
 * transitions.
 */
using System;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

public class InGameUI : Menu<InGameUI>
{
    [Header("Inventory bar")]
    [SerializeField] private Text lifeText;
    [SerializeField] private Text moneyText;
    [SerializeField] private Text bulletText;
    [Header("Brick")]
    [SerializeField] private GameObject brickPrefab;
    [FormerlySerializedAs("brickButton")] [SerializeField] private Button useBrickButton;
    [Header("Pistol")]
    public Button usePistolButton;
    [Header("Next level screen")]
    [SerializeField] private GameObject loadNextLevelScreen;
    [SerializeField] private Button loadNextLevelButton;
    [SerializeField] private AudioClip clueSoundFx;
    [Header("Others")]
    public Button togglePanoramaModeButton;
    [SerializeField] private Image fadeImage;

    private FollowModule followModule;
    private Player player;
    private Inventory inventory;
    private TemporaryInventory temporaryInventory;

    /// <summary>
    /// Zenject calls this before Start, so every field used in Start is already set.
    /// </summary>
    [Inject]
    public void Constructor(FollowModule followModule, Player player, Inventory inventory, TemporaryInventory temporaryInventory)
    {
        this.followModule = followModule;
        this.player = player;
        this.inventory = inventory;
        this.temporaryInventory = temporaryInventory;
    }

    void Start()
    {
        SetupInventoryHudBar();

        SetupPanoramaModeButton();

        // The overlay starts opaque black and fades out over one second, so the level is revealed
        // rather than popping in.
        fadeImage.gameObject.SetActive(true);
        fadeImage.color = Color.black;
        FadeHudToClear(1);

        // Polled each frame, and it emits only when the combined value changes: true while the
        // player is idle and it is its turn.
        var isPlayerReadyToPlace = player.ObserveEveryValueChanged(p => p.state == PlayerState.Idle && p.isMyTurn);
            
        // The button is clickable only when the player is ready and either inventory holds a
        // pistol; its visibility is set separately below.
        isPlayerReadyToPlace.Select(val => val && (inventory.gotPistol || player.temporaryInventory.gotPistol)).BindToButtonOnClick(usePistolButton,
            _ => { player.UsePistol(); }).AddTo(this);
            
        // Either inventory gaining or losing the pistol re-evaluates visibility from both flags.
        Observable.Merge(inventory.GotPistolAsObservable(), temporaryInventory.GotPistolAsObservable()).Subscribe(_ => {
            usePistolButton.gameObject.SetActive(inventory.gotPistol || temporaryInventory.gotPistol);
        }).AddTo(this);
        
        isPlayerReadyToPlace.BindToButtonOnClick(useBrickButton,
            _ => { player.UseBrick(); }).AddTo(this);
        
        // The brick button is hidden while the player has no bricks, even if it would be
        // interactable.
        player.ObserveEveryValueChanged(p => p.brickCount > 0).Subscribe(hasBricks => {
            useBrickButton.gameObject.SetActive(hasBricks);
        }).AddTo(this);

        // Repeats indefinitely to draw attention to the brick button, beginning after a 2-second
        // delay.
        useBrickButton.transform.DOPunchScale(Vector3.one * .3f,1f, 1, 0).SetDelay(2f).SetLoops(-1);

    }

    void SetupInventoryHudBar()
    {
        // Initial values are written directly so the first counting animation starts from the real
        // current number.
        lifeText.text = inventory.life.ToString();
        moneyText.text = (temporaryInventory.money + inventory.money).ToString();
        bulletText.text = (inventory.bullets + temporaryInventory.bullets).ToString();
        
        // Money and bullets are each split across two inventories; a change in either re-emits the
        // recomputed total, for example 5 stored plus 3 temporary shows 8.
        var moneyChangeAsObservable = Observable.Merge(temporaryInventory.MoneyAsObservable(),
            inventory.MoneyAsObservable()).Select(_ => temporaryInventory.money + inventory.money);
        
        var bulletChangeAsObservable =
            Observable.Merge(inventory.BulletsAsObservable(), temporaryInventory.BulletsAsObservable())
                .Select(_ => inventory.bullets + temporaryInventory.bullets);
        
        BindText(inventory.LifeAsObservable(), lifeText).AddTo(this);
        // Money waits one second before counting, unlike life and bullets.
        BindText(moneyChangeAsObservable, moneyText, 1).AddTo(this);
        
        BindText(bulletChangeAsObservable, bulletText).AddTo(this);
    }

    /// <summary>
    /// Animates a Text from the number it currently shows to each new value; the returned
    /// subscription must be disposed by the caller.
    /// </summary>
    static IDisposable BindText(IObservable<int> observable, Text text, float initialDelay = 0)
    {
        return observable.Subscribe(newValue =>
        {
            var cur = 0;
            // Non-numeric text, such as an empty label, makes the count start from 0.
            if (!int.TryParse(text.text, out cur)) cur = 0;

            var seq = DOTween.Sequence();
            seq.AppendInterval(initialDelay);
            seq.Append(text.transform.DOScale(1.25f, .15f));
            // Joined with the scale-up, so both start together; "#0" rounds the tweened float, so
            // going from 10 to 25 shows whole numbers over 0.75 s.
            seq.Join(DOTween.To(value => text.text = value.ToString("#0"), cur, newValue, .75f));
            // Starts only after the 0.75 s count, the longer of the two joined tweens.
            seq.Append(text.transform.DOScale(1f, .15f));
        });
    }

    void SetupPanoramaModeButton()
    {
        // Panorama cannot be toggled while a walk path is being built.
        player.ObserveEveryValueChanged(p => p.isCreatingWalkPath).Subscribe(value =>
        {
            togglePanoramaModeButton.interactable = !value;
        }).AddTo(this);
        
        var isButtonUp = togglePanoramaModeButton.OnPointerUpAsObservable().Select(_ => false);

        var isButtonDown = togglePanoramaModeButton.OnPointerDownAsObservable().Select(_ => true);

        // A press turns panorama on and disables the player's input, and a release reverses both;
        // presses and releases are ignored while the button is not interactable.
        Observable.Merge(isButtonDown, isButtonUp).Where(_ => togglePanoramaModeButton.interactable)
            .Do(isDown => { player.enabled = !isDown; })
            .Subscribe(isDown => followModule.SetPanoramaMode(isDown))
            .AddTo(this);
    }

    /// <summary>
    /// Exposed as an inspector button that works only in play mode.
    /// </summary>
    [Sirenix.OdinInspector.Button, DisableInEditorMode]
    public void PlayBrickCollectedAnimation()
    {
        ItemShowOffMenu.Show().SetPrefab(brickPrefab)
            .SetFinalUIPos(useBrickButton.transform.position)
            .DestroyOnEnd()
            .Run();
    }

    void FadeHudTo(float alpha, float duration, TweenCallback onComplete = null)
    {
        fadeImage.DOFade(alpha, duration).SetEase(Ease.Linear).OnComplete(onComplete);
    }

    public void FadeHudToDark(float duration, TweenCallback onComplete = null)
    {
        // The image is activated so the fade is visible and covers the HUD while darkening.
        FadeHudTo(1, duration, onComplete);
        fadeImage.gameObject.SetActive(true);
    }

    public void FadeHudToClear(float duration, TweenCallback onComplete = null)
    {
        // The overlay is deactivated only after it is fully clear, then the caller's callback
        // runs.
        FadeHudTo(0, duration, () =>
        {
            fadeImage.gameObject.SetActive(false);
            if (onComplete != null)
                onComplete();
        });
    }

    /// <summary>
    /// Any focus change forces panorama mode off and gives the player back its input, so a
    /// pointer-up lost while unfocused cannot leave the camera or the player stuck.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (followModule != null)
            followModule.SetPanoramaMode(false);
        if (player != null)
            player.enabled = true;
    }

    /// <summary>
    /// Empty, so the back action does nothing on this menu.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    public void Restart()
    {
        GameManager.instance.Restart();
    }

    public void QuitGame()
    {
        GameManager.instance.QuitToMainMenu();
    }
}
