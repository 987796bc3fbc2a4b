using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// Runs a stage: the turns of the player and the zombies, saving and undoing turns, the player's
/// death and the completion of the stage.
/// </summary>
public class GameManager : MonoBehaviour
{
    private const int MainMenuBuildIndex = 2;
    private const int LastStageBuildIndex = 18;
    /// <summary>
    /// Seconds of game time between the player's death and the menu that follows it.
    /// </summary>
    private const float DeathMenuDelay = 2f;

    public static GameManager instance { get; private set; }

    public bool stageCompleted { get; private set; }

    public event Action OnStageCompleted;

    private Player player;
    private Inventory inventory;
    private TemporaryInventory temporaryInventory;

    private List<Zombie> zombies;

    /// <summary>
    /// The zombies taking the current turn and those of them that have finished it.
    /// </summary>
    private readonly List<Zombie> turnZombies = new List<Zombie>();
    private readonly HashSet<Zombie> finishedZombies = new HashSet<Zombie>();
    /// <summary>
    /// Set while the zombies' turn runs.
    /// </summary>
    private CompositeDisposable zombiesTurn;

    private void Awake()
    {
        instance = this;
        zombies = FindObjectsOfType<Zombie>().ToList();
    }

    [Inject]
    public void Constructor(Player player, Inventory inventory, TemporaryInventory temporaryInventory)
    {
        this.player = player;
        this.inventory = inventory;
        this.temporaryInventory = temporaryInventory;
    }

    private void Start()
    {
        player.OnEndTurnAsObservable()
            .Where(_ => !player.isDead && !stageCompleted)
            .Subscribe(_ => RunZombiesTurn())
            .AddTo(this);

        // isDead turns false again when the death is undone, so each death is seen.
        player.ObserveEveryValueChanged(p => p.isDead)
            .Where(isDead => isDead)
            .Subscribe(_ => OnPlayerDied())
            .AddTo(this);
    }

    private void OnDestroy()
    {
        StopZombiesTurn();

        if (instance == this)
            instance = null;
    }

    #region Turns

    /// <summary>
    /// Every living zombie takes its turn at the same time; the player's turn begins when all have
    /// finished.
    /// </summary>
    private void RunZombiesTurn()
    {
        StopZombiesTurn();

        turnZombies.Clear();
        finishedZombies.Clear();
        turnZombies.AddRange(zombies.Where(zombie => zombie != null && !zombie.isDead));

        if (turnZombies.Count == 0)
        {
            player.BeginTurn();
            return;
        }

        var turn = zombiesTurn = new CompositeDisposable();

        // A zombie's turn may finish at once, while the others are still being started. A zombie
        // that dies during its turn (gas) has finished it too.
        foreach (var zombie in turnZombies.ToArray())
        {
            zombie.ProcessTurnAsObservable()
                .Merge(zombie.ObserveEveryValueChanged(z => z.isDead).Where(isDead => isDead).AsUnitObservable())
                .Take(1)
                .Subscribe(_ => OnZombieTurnFinished(zombie, turn))
                .AddTo(turn);
        }
    }

    private void OnZombieTurnFinished(Zombie zombie, CompositeDisposable turn)
    {
        if (turn != zombiesTurn)
            return;

        finishedZombies.Add(zombie);

        if (turnZombies.All(finishedZombies.Contains))
        {
            zombiesTurn = null;
            turn.Dispose();

            if (!player.isDead)
                player.BeginTurn();
        }
    }

    private void StopZombiesTurn()
    {
        if (zombiesTurn == null)
            return;

        var turn = zombiesTurn;
        zombiesTurn = null;
        turn.Dispose();
    }

    /// <summary>
    /// Zombies still taking their turn, not yet finished.
    /// </summary>
    private Zombie[] GetUnfinishedZombies()
    {
        return turnZombies
            .Where(zombie => zombie != null && !finishedZombies.Contains(zombie))
            .ToArray();
    }

    /// <summary>
    /// Stores the turn data of every entity, before the player's move runs.
    /// </summary>
    public void SaveTurn()
    {
        foreach (var entity in FindObjectsOfType<Entity>())
            entity.StoreTurnData();
    }

    /// <summary>
    /// Rewinds every entity to the last saved turn and gives the turn to the player.
    /// </summary>
    public void UndoLastTurn()
    {
        if (zombiesTurn != null)
        {
            var unfinished = GetUnfinishedZombies();
            StopZombiesTurn();

            foreach (var zombie in unfinished)
                zombie.StopAllCoroutines();
        }

        foreach (var entity in FindObjectsOfType<Entity>())
            entity.RewindTurn();

        player.BeginTurn();
    }

    /// <summary>
    /// Ends the zombies' running turn at once, each zombie jumping to where its turn ends. False
    /// when a zombie kills the player on the way.
    /// </summary>
    public bool SkipEnemiesTurn()
    {
        if (zombiesTurn == null)
            return true;

        var unfinished = GetUnfinishedZombies();
        StopZombiesTurn();

        foreach (var zombie in unfinished)
        {
            if (!zombie.SkipAnimationToNextTurn())
                return false;
        }

        player.BeginTurn();
        return true;
    }

    /// <summary>
    /// Leaves the zombie out of the turns, for a zombie removed from the stage.
    /// </summary>
    public void UnRegisterZombie(Zombie zombie)
    {
        zombies.Remove(zombie);
        turnZombies.Remove(zombie);
    }

    #endregion

    #region Death and stage end

    private void OnPlayerDied()
    {
        inventory.life--;

        Observable.Timer(TimeSpan.FromSeconds(DeathMenuDelay))
            .Subscribe(_ =>
            {
                if (inventory.life > 0)
                    GameoverMenu.Show();
                else
                    Menus.InGame.YourLifeIsOverMenu.Show();
            })
            .AddTo(this);
    }

    /// <summary>
    /// Saves the stage's score and pickups, then shows the report and acts on its choice.
    /// </summary>
    public void StageCompleted()
    {
        stageCompleted = true;
        OnStageCompleted?.Invoke();

        inventory.AddScoreData(StageScoreReportMenuInGame.GetStageScoreData());

        // The amounts move into the inventory, so the HUD's sum of both stays the same. The clue
        // stays, as the report reads it.
        inventory.money += temporaryInventory.money;
        inventory.bullets += temporaryInventory.bullets;
        temporaryInventory.money = 0;
        temporaryInventory.bullets = 0;

        if (temporaryInventory.gotPistol)
            inventory.gotPistol = true;
        if (temporaryInventory.hasClue)
            inventory.AddClue(temporaryInventory.clue);

        StageScoreReportMenuInGame.ShowAsObservable()
            .First()
            .Subscribe(reason =>
            {
                switch (reason)
                {
                    case StageScoreReportMenuInGame.CloseReason.Continue:
                        LoadNextStage();
                        break;
                    case StageScoreReportMenuInGame.CloseReason.Restart:
                        Restart();
                        break;
                    case StageScoreReportMenuInGame.CloseReason.QuitLevel:
                        QuitToMainMenu();
                        break;
                }
            })
            .AddTo(this);
    }

    /// <summary>
    /// After the last stage, goes back to the main menu as QuitToMainMenu does.
    /// </summary>
    private void LoadNextStage()
    {
        var buildIndex = SceneManager.GetActiveScene().buildIndex;

        if (buildIndex >= LastStageBuildIndex)
            QuitToMainMenu();
        else
            SceneLoader.LoadScene(buildIndex + 1);
    }

    public void Restart()
    {
        SceneLoader.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Loads the main menu, which opens the stage list at this stage's chapter.
    /// </summary>
    public void QuitToMainMenu()
    {
        StagesMenu.initialPage = StagesMenu.BuildIndexToChapterIndex(SceneManager.GetActiveScene().buildIndex);
        SceneLoader.LoadScene(MainMenuBuildIndex);
    }

    #endregion
}
