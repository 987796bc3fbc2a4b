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
	
	public static void Show(string message)
	{
		Open();

		instance.messageText.text = message;

		// Closes itself after three seconds; AddTo ties the timer to the menu so it is dropped if
		// the menu is destroyed.
		Observable.Timer(TimeSpan.FromSeconds(3))
			.Subscribe(_ => Close())
			.AddTo(instance);
	}
}
