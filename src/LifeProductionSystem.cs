/*
 * Runs a timed life production. BeginLifeProduction stores a flag and a finish time in
 * PlayerPrefs, and a one-second interval refreshes a countdown text while production runs. Once
 * the finish time passes, the text reads Collect until FinalizeLifeProduction adds
 * lifesPerProduction lives to the inventory and plays a hearts animation. Start reads the finish
 * time back from PlayerPrefs, so a countdown survives a restart. A watcher plays the show clip
 * while a countdown is running and the hide clip otherwise, and AdvanceProductionTime moves the
 * stored finish time earlier.
 */
using System;
using System.Globalization;
using DG.Tweening;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LifeProductionSystem : MonoBehaviour
{
    [Space, SerializeField] private Animation lifeProductionAnimation;
    [SerializeField] private AnimationClip showAnimationClip;
    [SerializeField] private AnimationClip hideAnimationClip;

    [Header("Configuration"), MinValue(0)]
    [SerializeField] int lifesPerProduction = 3;
    [Tooltip("Tempo total que a produção de vidas deve demorar")]
    [SerializeField] float productionDurationInMinutes = 60f;

    [Header("Debug stuff"), ShowInInspector]
    [DisplayAsString]
    DateTime nextProductionTime;

    const string COLLECT_PRODUCTION_ANIMATION_GROUP = "Collect Production Animation";

    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP)] Image lifeImagePrefab;
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP)] Transform lifeImagesContainer;

    [Title("Moviment")]
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), LabelText("Life initial point")]
    Transform lifeAnimationInitialPoint;
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), LabelText("Life end point")]
    Transform lifeAnimationEndPoint;

    [Title("Time Setup")]
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SuffixLabel("sec")] float initialScale;
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SuffixLabel("sec")] float finalScale = 0.5f;
    [Space, SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SuffixLabel("sec")] float intervalBetweenHearts = 0.2f;
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SuffixLabel("sec")] float scaleDuration = 0.2f;
    [SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SuffixLabel("sec")] float movimentDuration = 0.5f;

    [Space, SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SuffixLabel("sec")] float hideFadeDuration = 0.5f;

    [Space, SerializeField, FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP)] AudioSystem.AudioGroup lifeProductionSound;

    const string KEY_NEXT_PRODUCTION_TIME = "life production: finalized time";
    const string KEY_IS_PRODUCING_LIFE = "life production: is producing life";
    public bool isProducingLife
    {
        // GetInt returns 0 for a missing key, so production is off until BeginLifeProduction sets
        // the flag.
        get => PlayerPrefs.GetInt(KEY_IS_PRODUCING_LIFE) == 1;
        private set => PlayerPrefs.SetInt(KEY_IS_PRODUCING_LIFE, value ? 1 : 0);
    }

    /// <summary>
    /// Receives the countdown, the Collect text and the Produce text.
    /// </summary>
    public TextMeshProUGUI qqqqq;

    /// <summary>
    /// True only while producing and once the current time has reached the finish time.
    /// </summary>
    public bool lifeProductionFinalized => isProducingLife && DateTime.Now >= nextProductionTime;

    void Start()
    {
        nextProductionTime = GetNextProductionTime();

        // Where drops ticks while not producing, so the text is left alone then.
        Observable.Interval(TimeSpan.FromSeconds(1f)).Where(_ => isProducingLife).Subscribe(_ =>
        {
            UpdateLifeProductionUI();
        }).AddTo(this);

        // This becomes false both when the countdown runs out and when production stops, and
        // either case plays the hide clip. ObserveEveryValueChanged emits the current value first,
        // so a clip also plays at startup.
        this.ObserveEveryValueChanged(_ => isProducingLife && !lifeProductionFinalized).DistinctUntilChanged().Subscribe(isCountingDown =>
        {
            lifeProductionAnimation.Play((isCountingDown ? showAnimationClip : hideAnimationClip).name);
        }).AddTo(this);
    }

    private void UpdateLifeProductionUI()
    {
        if (!lifeProductionFinalized)
        {
            var timeLeft = nextProductionTime.Subtract(DateTime.Now);

            // TimeSpan.Hours excludes whole days; for example, 59 min 30 s left shows 00:59:30.
            qqqqq.text = string.Format("{0:00}:{1:00}:{2:00}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }
        else
        {
            qqqqq.text = "Collect";
        }
    }

    [ButtonGroup, DisableInEditorMode]
    public void BeginLifeProduction()
    {
        isProducingLife = true;
        // With the default 60 minutes, the finish time is one hour from now.
        SetNextProductionTime(DateTime.Now.AddMinutes(productionDurationInMinutes));
    }

    [ButtonGroup, DisableInEditorMode]
    public void FinalizeLifeProduction()
    {
        isProducingLife = false;
        qqqqq.text = "Produce";

        // Adding through the Inventory setter notifies subscribers and saves; with the default of
        // 3, life 5 becomes 8.
        Dependency.GetInventory().life += lifesPerProduction;
        PlayLifeAnimation();
    }

    [Button, DisableInEditorMode]
    private void PlayLifeAnimation()
    {
        lifeProductionSound.Play();

        // Three hearts are animated, and each is kept in images so OnComplete can destroy it.
        var images = new Image[3];
        Sequence sequence = DOTween.Sequence();

        for (int i = 0; i < 3; i++)
        {
            Image image = images[i] = Instantiate(lifeImagePrefab, lifeAnimationInitialPoint.position, Quaternion.identity, lifeImagesContainer);

            image.transform.localScale = Vector3.one * initialScale;

            // Each heart waits i * intervalBetweenHearts, then scales, moves and fades in turn.
            // With the defaults, the third heart starts at 0.4 s and ends at 0.4+0.2+0.5+0.5 = 1.6
            // s.
            var tween = DOTween.Sequence().
                AppendInterval(i * intervalBetweenHearts).
                Append(image.transform.DOScale(finalScale, scaleDuration)).
                Append(image.transform.DOMove(lifeAnimationEndPoint.position, movimentDuration)).
                Append(image.DOFade(0f, hideFadeDuration));

            // Join runs the three heart sequences in parallel, so OnComplete fires after the
            // latest-starting heart finishes.
            sequence.Join(tween);
        }

        sequence.OnComplete(() =>
        {
            for (int i = 0; i < images.Length; i++)
            {
                Destroy(images[i].gameObject);
            }
        });
    }

    private void SetNextProductionTime(DateTime time)
    {
        nextProductionTime = time;
        // Invariant culture is used both here and in GetNextProductionTime, so the stored text
        // parses the same way on any device locale.
        PlayerPrefs.SetString(KEY_NEXT_PRODUCTION_TIME, time.ToString(CultureInfo.InvariantCulture));
    }

    public DateTime GetNextProductionTime()
    {
        var value = PlayerPrefs.GetString(KEY_NEXT_PRODUCTION_TIME);
        DateTime date;

        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            return date;
        }
        else
        {
            // A missing or unreadable stored time falls back to one hour from now, and that
            // fallback is computed again on every call.
            return DateTime.Now.AddHours(1);
        }
    }

    public void AdvanceProductionTime(double minutes)
    {
        Debug.LogFormat(this, "Life production advanced by {0} minutes", minutes);
        // This reads the stored time rather than the field and updates both; for example, a finish
        // at 11:00 advanced by 30 minutes becomes 10:30.
        SetNextProductionTime(GetNextProductionTime().Subtract(TimeSpan.FromMinutes(minutes)));
    }

    [Button, DisableInEditorMode]
    void AdvanceProduction()
    {
        AdvanceProductionTime(30);
    }
}
