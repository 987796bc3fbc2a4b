/*
 * Main menu hub. On Start it opens itself, reopens the stage list or a thanks screen when
 * returning from play, syncs the daily reward button with the reward system and wires navigation
 * buttons to other menus. A second injection method finds the first uncompleted stage and shows it
 * as the current stage. The life production button starts, collects or shows production, depending
 * on the scene's life production system.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Extensions;
using Zenject;
using DG.Tweening;
using Sirenix.OdinInspector;

/// <summary>
/// Pair of zero-based chapter and level indices, used here to remember the first stage not yet
/// completed.
/// </summary>
public struct ChapterLevelIndex
{
    public int chapterIndex, levelIndex;

    public ChapterLevelIndex(int chapterIndex, int levelIndex)
    {
        this.chapterIndex = chapterIndex;
        this.levelIndex = levelIndex;
    }
}

public class MainMenu : Menu<MainMenu> {

    public enum CurrentMenu { NewsAndGameModes, StageList }

    [Header("Navigation")]
    [SerializeField]
    private Button storyModeButton = default;
    [SerializeField]
    private Button openAccountButton = default;

    [Title("Actions")]
    [SerializeField]
    private Button openDailyRewardButton = default;
    [SerializeField]
    private Button openStoreButton = default;
    [SerializeField]
    private Button openLifeProductionButton = default;

    [Header("Coming Soon")]
    [SerializeField]
    private Button creationModeButton = default;
    [SerializeField]
    private CanvasGroup creationModeSomingSoonImageCanvasGroup = default;

    [Header("NavBar Actions")]
    [SerializeField]
    private Button facebookLoginButton = default;

    [Header("Audios")]
    [SerializeField]
    private AudioSystem.AudioGroup rewardNotAvailableSound = default;

    [Space]
    [SerializeField]
    private ParticleSystem coinParticleSystem = default;

    [SerializeField]
    private TextMeshProUGUI currentStageText = default;
    [SerializeField]
    private Image currentStageImage = default;

    public CurrentMenu currentMenu;
    public static CurrentMenu initialMenu;
    
    public ChapterLevelIndex lastPlayed;

    private LifeProductionSystem lifeProductionSystem;
    private DailyRewardSystem dailyRewardSystem;
    private Setups.Stages.AllStages allStages;

    [Inject]
    public void Constructor(DailyRewardSystem dailyRewardSystem, Setups.Stages.AllStages allStages)
    {
        this.dailyRewardSystem = dailyRewardSystem;
        this.allStages = allStages;
    }

    void Start()
    {
        Open();

        // A non-negative initial page means the stage list should be reopened. Once every stage in
        // all chapters is completed, the page is reset to -1 and the thanks screen is shown
        // instead.
        if (StagesMenu.initialPage >= 0)
        {
            // Verifica se jogador jogou todos os níveis
            if (allStages.chapters.SelectMany(c => c.stages).All(s => s.completed))
            {
                StagesMenu.initialPage = -1;
                SimpleMenu<Menus.MainMenu.ThanksForPlayMenu>.Show();
            }
            else
            {
                SimpleMenu<StagesMenu>.Show();
            }
        }

        creationModeSomingSoonImageCanvasGroup.alpha = 0;

        // Called once directly so the button's animator matches the current reward availability
        // before any event arrives.
        DailyRewardSystem_OnGiveReward();
        dailyRewardSystem.OnGiveReward += DailyRewardSystem_OnGiveReward;

        // Looked up in the scene rather than injected; LifeProductionButtonInteracted depends on
        // it being found here.
        lifeProductionSystem = FindObjectOfType<LifeProductionSystem>();

        openStoreButton.onClick.AddListener(StoreMenu.Show);
        storyModeButton.onClick.AddListener(StagesMenu.Show);
        facebookLoginButton.onClick.AddListener(Menus.MainMenu.FacebookConnectMenu.Show);
        openAccountButton.onClick.AddListener(AccountMenu.Show);

        creationModeButton.onClick.AddListener(OpenCreationMode);

        openLifeProductionButton.onClick.AddListener(LifeProductionButtonInteracted);

        // When no reward is available, the button only plays a sound instead of opening the reward
        // menu.
        openDailyRewardButton.onClick.AddListener(() =>
        {
            if (dailyRewardSystem.HaveReward())
            {
                DailyRewardMenu.Show();
            }
            else
            {
                rewardNotAvailableSound.Play();
            }
        });
    }

    [Button(ButtonSizes.Small)]
    void OpenCreationMode()
    {
        // Fades the coming-soon image in over 0.3 s, holds 1 s, then fades out over 0.9 s, 2.2 s
        // in total.
        DOTween.Sequence()
            .Append(creationModeSomingSoonImageCanvasGroup.DOFade(1, 0.3f))
            .AppendInterval(1)
            .Append(creationModeSomingSoonImageCanvasGroup.DOFade(0, 0.9f));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        dailyRewardSystem.OnGiveReward -= DailyRewardSystem_OnGiveReward;
    }

    void DailyRewardSystem_OnGiveReward()
    {
        // Only the animator trigger changes, not interactable, so the button stays clickable and
        // the click handler decides what happens.
        openDailyRewardButton.animator.SetTrigger(dailyRewardSystem.HaveReward() ? "Normal" : "Disabled");
    }
    
    private void LifeProductionButtonInteracted()
    {
        // Three states: not producing starts production; producing and finalized collects it;
        // producing and not finalized opens the life production menu.
        if (!lifeProductionSystem.isProducingLife)
        {
            lifeProductionSystem.BeginLifeProduction();
        }
        else if (lifeProductionSystem.lifeProductionFinalized)
        {
            lifeProductionSystem.FinalizeLifeProduction();
        }
        else
        {
            LifeProductionMenu.Show();
        }
    }

    /// <summary>
    /// Scans chapters and stages in order and stops at the first uncompleted one. For example, if
    /// chapter 0 is all done and stage 0 of chapter 1 is not, lastPlayed becomes (1, 0) and the
    /// text reads CHAPT 2 / LEVEL 1. If every stage is completed, nothing is set.
    /// </summary>
    [Inject]
    public void Constructor(Setups.Stages.AllStages allStages)
    {
        // Current chapter and stage
        for (int i = 0; i < allStages.chapters.Length; i++)
        {
            for (int j = 0; j < allStages.chapters[i].stages.Length; j++)
            {
                if (!allStages.chapters[i].stages[j].completed)
                {
                    lastPlayed = new ChapterLevelIndex(i, j);

                    currentStageText.text = $"CHAPT {i + 1} / LEVEL {j + 1}";
                    currentStageImage.sprite = allStages.chapters[i].thumbnailImage;
                    return;
                }
            }
        }
    }

    public void PlayParticles() {
		coinParticleSystem.Play ();
	}

    public override void OnBackPressed()
    {
        // Disable System.back
    }
}
