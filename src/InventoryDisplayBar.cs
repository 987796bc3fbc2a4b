/*
 * Shows the injected Inventory's life, bullets and money as text and animates each change. Zenject
 * supplies the inventory through Constructor, and Start reads it, so injection must happen first.
 * BindChanges subscribes to the inventory's observables. Each life or money change shakes its
 * group transform and counts the text from the shown number to the new one, while bullets only
 * count. AddTo ties every subscription to this object's lifetime.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

public class InventoryDisplayBar : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI lifeText;
    [SerializeField] TextMeshProUGUI bulletsText;
    [SerializeField] TextMeshProUGUI moneyText;

    [Space, SerializeField] Transform lifeGroupTransform;
    [SerializeField] Transform moneyGroupTransform;

    [ShowInInspector, DisableInEditorMode] private Inventory inventory;

    [Inject]
    public void Constructor(Inventory inventory)
    {
        this.inventory = inventory;
    }

    void Start()
    {
        lifeText.text = inventory.life.ToString();
        moneyText.text = inventory.money.ToString();
        bulletsText.text = inventory.bullets.ToString();

        BindChanges();
    }

    void BindChanges()
    {
        inventory.LifeAsObservable().Subscribe(life =>
        {
            var sequence = DOTween.Sequence();
            // Three punch pairs run one after another, each moving up 5 units and scaling by 0.05
            // together over 0.2 s, so the shake lasts about 0.6 s.
            for (int i = 0; i < 3; i++)
            {
                sequence.
                    Append(lifeGroupTransform.DOPunchPosition(Vector3.up * 5f, 0.2f)).
                    Join(lifeGroupTransform.DOPunchScale(Vector3.one * 0.05f, 0.2f));
            }

            // The count starts from the number currently displayed rather than the previous
            // inventory value, so a change mid-tween begins from what the player sees. It reaches
            // the new value in 0.5 s and is shown with no decimals.
            DOTween.To(value => lifeText.text = value.ToString("0"), int.Parse(lifeText.text), life, 0.5f);
        }).AddTo(this);

        inventory.MoneyAsObservable().Subscribe(money =>
        {
            var sequence = DOTween.Sequence();
            for (int i = 0; i < 3; i++)
            {
                sequence.
                    Append(moneyGroupTransform.DOPunchPosition(Vector3.up * 5f, 0.2f)).
                    Join(moneyGroupTransform.DOPunchScale(Vector3.one * 0.05f, 0.2f));
            }
            DOTween.To(value => moneyText.text = value.ToString("0"), int.Parse(moneyText.text), money, 0.5f);
        }).AddTo(this);

        inventory.BulletsAsObservable().Subscribe(bullets =>
        {
            DOTween.To(value => bulletsText.text = value.ToString("0"), int.Parse(bulletsText.text), bullets, 0.5f);
        }).AddTo(this);
    }
}
