/*
 * End-of-stage score screen. Show builds a score record from the live game state and fills in the
 * goals, skulls and score message. Each action button pushes a reason through a subject and then
 * closes the menu, and callers can await that reason through ShowAsObservable. PlaySound plays
 * named clips from the audio groups and lets skull sounds play only as many times as the score.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class StageScoreReportMenuInGame : Menu<StageScoreReportMenuInGame>
{
    [Title("Skulls")]
    [SerializeField]
    [DrawWithUnity]
    private GameObject[] skulls;

    [SerializeField] private string[] scoreMessages = new string[] { "OK", "Good", "Excellent" };
    [Header("Score Message")]
    [SerializeField]
    private TextMeshProUGUI scoreText;

    [Header("Sounds")]
    [SerializeField] private AudioSource audioSource = default;
    [SerializeField] private AudioSystem.AudioGroup[] audios = default;

    [Header("Progress List")]
    [SerializeField]
    private TextMeshProUGUI clueFoundTextMesh = default;
    [SerializeField]
    private TextMeshProUGUI allEnemiesDeadTextMesh = default;
    [SerializeField]
    private TextMeshProUGUI levelFinishTextMesh = default;

    [Header("Actions")]
    [SerializeField]
    private Button homeButton = default;
    [SerializeField]
    private Button restartButton = default;
    [SerializeField]
    private Button continueButton = default;

    private Subject<CloseReason> onClose;
    private StageScoreData scoreData;
    private int skullSoundCount;

    public enum CloseReason { None, Restart, Continue, QuitLevel }

    protected override void Awake()
    {
        base.Awake();

        // Created in Awake so the button handlers and observers have a subject before Show;
        // disposed in OnDestroy.
        onClose = new Subject<CloseReason>();

        homeButton.onClick.AddListener(() =>
        {
            Close(CloseReason.QuitLevel);
        });

        restartButton.onClick.AddListener(() =>
        {
            Close(CloseReason.Restart);
        });

        continueButton.onClick.AddListener(() =>
        {
            Close(CloseReason.Continue);
        });
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        onClose.Dispose();
    }

    public static void Show()
    {
        Open();

        instance.scoreData = GetStageScoreData();
        instance.UpdateProgressUI();
    }

    public static IObservable<CloseReason> ShowAsObservable()
    {
        // Deferred: the menu opens only when subscribed, and the subscriber then receives each
        // close reason from the subject.
        return Observable.Create<CloseReason>(observer =>
        {
            Show();
            return instance.OnCloseAsObservable().Subscribe(observer);
        });
    }

    void Close(CloseReason reason)
    {
        // The reason is emitted before Close runs, so subscribers react while the menu is still
        // open.
        onClose.OnNext(reason);
        Close();
    }

    public void UpdateProgressUI()
    {
        if (scoreData.finished)
        {
            levelFinishTextMesh.fontStyle = FontStyles.Strikethrough;
        }
        if (scoreData.killedAllZombies)
        {
            allEnemiesDeadTextMesh.fontStyle = FontStyles.Strikethrough;
        }
        if (scoreData.clueFound)
        {
            clueFoundTextMesh.fontStyle = FontStyles.Strikethrough;
        }

        for (int i = 0; i < 3; i++)
        {
            skulls[i].SetActive(scoreData.score > i);
        }

        // Score must be 1 to 3: 1 gives OK and 3 gives Excellent, while 0 would index -1 and
        // throw.
        scoreText.text = scoreMessages[scoreData.score - 1];
    }

    public static StageScoreData GetStageScoreData()
    {
        // Reads the game state at call time; killedAllZombies is true when the scene has no
        // zombies, since All on an empty set returns true.
        return new StageScoreData()
        {
            finished = GameManager.instance.stageCompleted,
            levelIndex = SceneManager.GetActiveScene().buildIndex,
            clueFound = Player.instance.temporaryInventory.hasClue,
            killedAllZombies = FindObjectsOfType<Zombie>().All((Zombie z) => z.isDead)
        };
    }

    public void PlaySound(string soundName)
    {
        if (soundName == "caveira")
        {
            // Skull sounds stop once their count reaches the score: with a score of 2, the third
            // skull request returns silently.
            if (skullSoundCount >= scoreData.score)
            {
                return;
            }

            skullSoundCount++;
        }

        // First throws when no audio group has this name.
        var audioGroup = audios.First(a => a.name == soundName);
        audioSource.PlayOneShot(audioGroup);
    }

    public IObservable<CloseReason> OnCloseAsObservable()
    {
        return onClose;
    }
}
