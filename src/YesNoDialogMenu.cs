/*
 * Yes/no dialog that reports the choice to a callback given to Show or to the subscriber of
 * ShowAsObservable. Both buttons and the back action go through SetResult and then close the
 * dialog, with back counting as no.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UniRx;
using System.Security.Policy;
using System;

public class YesNoDialogMenu : Menu<YesNoDialogMenu>
{
	[SerializeField]
	private TextMeshProUGUI messageText;

	[SerializeField]
	private Button yesButton;

	[SerializeField]
	private Button noButton;

	[Header("Audio")]
	[SerializeField]
	private AudioSystem.AudioGroup yesSound;

	[SerializeField]
	private AudioSystem.AudioGroup noSound;
	
	private Subject<bool> resultSubject;

	private Action<bool> resultCallback;
	
	private void Start()
	{
		yesButton.onClick.AddListener(() =>
		{
			SetResult(true);
			yesSound.Play();
			Close();
		});

		noButton.onClick.AddListener(() =>
		{
			SetResult(false);
			noSound.Play();
			Close();
		});
	}

	public static void Show(string message, System.Action<bool> resultCallback)
	{
		Open();

		instance.messageText.text = message;
		instance.resultCallback = resultCallback;
	}

	/// <summary>
	/// Each listener is cleared after use so a later press cannot deliver a second answer, and the
	/// subject also completes, ending the observable.
	/// </summary>
	private void SetResult(bool result)
	{
		if (resultSubject != null)
		{
			resultSubject.OnNext(result);
			resultSubject.OnCompleted();
			resultSubject = null;
		}

		if (resultCallback != null)
		{
			resultCallback.Invoke(result);
			resultCallback = null;
		}
	}

	public override void OnBackPressed()
	{
		SetResult(false);
		Close();
	}

	public static IObservable<bool> ShowAsObservable(string message)
	{
		return Observable.Create<bool>(observer =>
		{
			Open();

			instance.messageText.text = message;
			// A fresh subject per subscription, and nothing is emitted until a button or back
			// press calls SetResult.
			instance.resultSubject = new Subject<bool>();
			return instance.resultSubject.Subscribe(observer);
		});
	}
}
