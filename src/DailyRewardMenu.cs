/*
 * Lets the player claim the daily reward. The button asks the injected reward system to try giving
 * it. When the system raises its reward event, the menu plays a sound, fires the main menu's coin
 * particles and closes itself 1.5 seconds later; the timer is bound to this object's lifetime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using TMPro;
using Zenject;

public class DailyRewardMenu : Menu<DailyRewardMenu>
{
    [SerializeField]
    private Button getRewardButton = default;

    [Space]
    [SerializeField]
    private AudioSystem.AudioGroup giveRewardSound = null;

    private DailyRewardSystem dailyRewardSystem;

    [Inject]
    public void Constructor(DailyRewardSystem dailyRewardSystem)
    {
        this.dailyRewardSystem = dailyRewardSystem;

        // Subscribed on injection and removed in OnDestroy, so a destroyed menu is not called
        // back.
        dailyRewardSystem.OnGiveReward += DailyRewardSystem_OnGiveReward;
    }

    void Start()
    {
        getRewardButton.onClick.AddListener(dailyRewardSystem.TryGiveReward);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        dailyRewardSystem.OnGiveReward -= DailyRewardSystem_OnGiveReward;
    }
    
    void DailyRewardSystem_OnGiveReward()
    {
        giveRewardSound.Play();
        MainMenu.instance.PlayParticles();

        Observable.Timer(TimeSpan.FromSeconds(1.5f))
            .Subscribe(_ =>
            {
                Close();
            })
            .AddTo(this);
    }

    //--------------
    // STATIC
    //--------------

    public static void Show()
    {
        Open();
    }
}
