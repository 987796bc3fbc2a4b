using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows dialog lines one at a time; the next button moves on and closes the menu after the last.
/// </summary>
public class DialogMenu : Menu<DialogMenu>
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Button nextButton;

    private string[] lines;
    private int currentLine;

    private void Start()
    {
        nextButton.onClick.AddListener(NextLine);
    }

    private void NextLine()
    {
        currentLine++;

        if (currentLine < lines.Length)
        {
            text.text = lines[currentLine];
        }
        else if (currentLine == lines.Length)
        {
            // Only the first press past the last line closes.
            Close();
        }
    }

    /// <summary>
    /// Emits once and completes when the menu manager reports the dialog closed.
    /// </summary>
    public static IObservable<Unit> ShowAsObservable(string[] lines)
    {
        if (lines.Length == 0) return Observable.ReturnUnit();

        return Observable.Create<Unit>(observer =>
        {
            var subscription = MenuManager.instance.OnMenuClosedAsObservable()
                .First(menu => menu is DialogMenu)
                .AsUnitObservable()
                .Subscribe(observer);

            Open();
            instance.lines = lines;
            instance.currentLine = 0;
            instance.text.text = lines[0];

            return subscription;
        });
    }
}
