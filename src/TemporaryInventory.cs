using System;
using UniRx;

/// <summary>
/// What the player picks up during one stage; it is added into the Inventory when the stage is
/// completed.
/// </summary>
public class TemporaryInventory
{
    private int m_money;
    private int m_bullets;
    private bool m_gotPistol;

    private readonly Subject<int> moneySubject = new Subject<int>();
    private readonly Subject<int> bulletsSubject = new Subject<int>();
    private readonly Subject<bool> gotPistolSubject = new Subject<bool>();

    /// <summary>
    /// Build index of the stage whose clue was found, -1 for none.
    /// </summary>
    public int clue = -1;

    public bool hasClue => clue >= 0;

    public int money
    {
        get { return m_money; }
        set
        {
            if (value == m_money) return;
            m_money = value;
            moneySubject.OnNext(value);
        }
    }

    public int bullets
    {
        get { return m_bullets; }
        set
        {
            if (value == m_bullets) return;
            m_bullets = value;
            bulletsSubject.OnNext(value);
        }
    }

    public bool gotPistol
    {
        get { return m_gotPistol; }
        set
        {
            if (value == m_gotPistol) return;
            m_gotPistol = value;
            gotPistolSubject.OnNext(value);
        }
    }

    public IObservable<int> MoneyAsObservable()
    {
        return moneySubject;
    }

    public IObservable<int> BulletsAsObservable()
    {
        return bulletsSubject;
    }

    public IObservable<bool> GotPistolAsObservable()
    {
        return gotPistolSubject;
    }
}
