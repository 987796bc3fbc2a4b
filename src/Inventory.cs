/*
 * Keeps the player's life, money, bullets, collected clues, best stage scores, daily-reward state
 * and pistol flag, and saves the whole object as JSON in PlayerPrefs after changes. Setters that
 * change a value push it to a UniRx subject and then call Save, so subscribers hear of a change
 * before it is persisted. Load rebuilds an instance from the stored JSON, or creates a fresh one
 * when the key is absent, and restores the key, which is not serialized. Editor edits of life,
 * money and bullets reach the same subjects through OnValueChanged callbacks.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

[Serializable]
public class Inventory
{
    public const string DefaultPlayerPrefsKey = "inventory";

    [OnValueChanged("InvokeLifeSubject")]
    [Delayed] public int m_life = 5;
    [OnValueChanged("InvokeMoneySubject")]
    [Delayed] public int m_money = 0;
    [OnValueChanged("InvokeBulletsSubject")]
    [Delayed] public int m_bullets;
    [SerializeField, ListDrawerSettings(Expanded = false)]
    private List<int> m_cluesList;
    [SerializeField, ListDrawerSettings(Expanded = false)]
    private List<StageScoreData> m_stageData;
    [SerializeField] private String m_lastDailyReward;
    [SerializeField] private bool m_gotPistol;
    [SerializeField] private int m_dailyRewardCount;

    Subject<int> lifeSubject;
    Subject<int> moneySubject;
    Subject<int> newClueSubject;
    Subject<int> bulletsSubject;
    Subject<StageScoreData> stageDataSubject;
    Subject<bool> gotPistolSubject;

    /// <summary>
    /// Kept out of the JSON, as a private field without SerializeField; Load sets it again.
    /// </summary>
    string playerPrefsKey;


    #region properties

    public virtual int dailyRewardCount
    {
        get { return m_dailyRewardCount; }
        set
        {
            m_dailyRewardCount = value;
            Save();
        }
    }

    public virtual System.DateTime lastDailyReward
    {
        get
        {
            DateTime returnedTime;
            // An empty or unparseable stored text yields the current time, so a missing record
            // reads as just now.
            if (DateTime.TryParse(m_lastDailyReward, out returnedTime))
            {
                return returnedTime;
            }
            else
            {
                return DateTime.Now;
            }
        }
        set
        {
            m_lastDailyReward = value.ToString();
            Save();
        }
    }

    /// <summary>
    /// ToArray returns a copy, so callers cannot change the stored scores; updates go through
    /// AddScoreData.
    /// </summary>
    public StageScoreData[] stageData => m_stageData.ToArray();

    public int bullets
    {
        get { return m_bullets; }
        set
        {
            // Assigning the current value does nothing: there is no notification and no save.
            if (value == m_bullets) return;
            m_bullets = value;
            bulletsSubject.OnNext(value);
            Save();
        }
    }

    public int life
    {
        get { return m_life; }
        set
        {
            if (value == m_life) return;

            m_life = value;
            lifeSubject.OnNext(value);
            Save();
        }
    }

    public int money
    {
        get { return m_money; }
        set
        {
            if (value == m_money) return;
            m_money = value;
            moneySubject.OnNext(value);
            Save();
        }
    }

    public int[] clues => m_cluesList.ToArray();

    public bool gotPistol
    {
        get { return m_gotPistol; }
        set
        {
            if (m_gotPistol == value) return;

            m_gotPistol = value;
            gotPistolSubject.OnNext(value);
            Save();
        }
    }
    #endregion

    #region	constructors

    public Inventory() : this(DefaultPlayerPrefsKey) { }
    #endregion

    /// <summary>
    /// Fresh state: empty clue and score lists and new subjects, with life 5, money 0 and bullets 0
    /// from the field initializers.
    /// </summary>
    public Inventory(string playerPrefsKey = DefaultPlayerPrefsKey)
    {
        this.playerPrefsKey = playerPrefsKey;

        m_cluesList = new List<int>();
        m_stageData = new List<StageScoreData>();

        lifeSubject = new Subject<int>();
        moneySubject = new Subject<int>();
        newClueSubject = new Subject<int>();
        bulletsSubject = new Subject<int>();
        stageDataSubject = new Subject<StageScoreData>();
        gotPistolSubject = new Subject<bool>();
    }

    public void AddClue(int stage)
    {
        // Clues act as a set of stage numbers: a stage already present is ignored, with no
        // notification and no save.
        if (m_cluesList.Contains(stage)) return;

        m_cluesList.Add(stage);

        newClueSubject.OnNext(stage);
        Save();
    }

    public void AddScoreData(StageScoreData scoreData)
    {
        // Keeps one entry per levelIndex, and an existing entry is replaced only by a strictly
        // higher score. The subject still emits and Save still runs when the new score is not
        // kept. For example, with 120 stored for level 3, adding 100 leaves 120 but still emits
        // the 100 data.
        int index = m_stageData.FindIndex(s => s.levelIndex == scoreData.levelIndex);

        if (index >= 0)
        {
            if (scoreData.score > m_stageData[index].score)
            {
                m_stageData[index] = scoreData;
            }
        }
        else
        {
            m_stageData.Add(scoreData);
        }

        stageDataSubject.OnNext(scoreData);
        Save();
    }

    [Button]
    public void Save()
    {
        // JsonUtility writes the public fields and the [SerializeField] private ones, so the
        // subjects and playerPrefsKey stay out of the JSON.
        string json = JsonUtility.ToJson(this);
        PlayerPrefs.SetString(playerPrefsKey, json);
    }

    public static Inventory Load(string playerPrefsKey = DefaultPlayerPrefsKey)
    {
        if (!PlayerPrefs.HasKey(playerPrefsKey))
            return new Inventory(playerPrefsKey);

        var json = PlayerPrefs.GetString(playerPrefsKey);
        var inv = JsonUtility.FromJson<Inventory>(json);
        // The key is not in the JSON, so it is set here; without this, later saves would not
        // target the key the data was loaded from.
        inv.playerPrefsKey = playerPrefsKey;

        return inv;
    }


    public IObservable<int> LifeAsObservable()
    {
        return lifeSubject;
    }

    public IObservable<int> MoneyAsObservable()
    {
        return moneySubject;
    }

    public IObservable<int> NewClueAsObservable()
    {
        return newClueSubject;
    }

    public IObservable<int> BulletsAsObservable()
    {
        return bulletsSubject;
    }

    public IObservable<StageScoreData> StageScoreDataAsObservable()
    {
        return stageDataSubject;
    }

    public IObservable<bool> GotPistolAsObservable()
    {
        return gotPistolSubject;
    }

    /// <summary>
    /// Odin calls this after life is edited in the inspector; the field is already set, so only the
    /// notification runs and nothing is saved.
    /// </summary>
    private void InvokeLifeSubject(int newLife)
    {
        lifeSubject.OnNext(newLife);
    }

    private void InvokeMoneySubject(int newMoney)
    {
        moneySubject.OnNext(newMoney);
    }

    private void InvokeBulletsSubject(int newBullets)
    {
        bulletsSubject.OnNext(newBullets);
    }
}
