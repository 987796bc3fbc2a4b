using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UniRx;
using System;

public class SimpleNotificationMenu : Menu<SimpleNotificationMenu>
{
	[SerializeField]
	private TextMeshProUGUI messageText;
	private IDisposable closeTimer;
	
	public static void Show(string message)
	{
		Open();

		instance.messageText.text = message;

		// Closes itself three seconds after the last Show, whose timer replaces the earlier one;
		// AddTo ties the timer to the menu so it is dropped if the menu is destroyed.
		instance.closeTimer?.Dispose();
		instance.closeTimer = Observable.Timer(TimeSpan.FromSeconds(3))
			.Subscribe(_ => Close())
			.AddTo(instance);
	}
}
