/*
 * Flies a heart from the screen spot of a world position to a fixed target, shrinking and fading
 * it, then closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LifeFoundMenu : Menu<LifeFoundMenu>
{
	[SerializeField]
	private Transform imageTransform;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Image hearthImage;
	[SerializeField]
	private Transform hearthEndTrasnform;
	
	private void AnimateToEnd(Vector3 screenPoint)
	{
		hearthImage.transform.position = screenPoint;

		// Timeline: move at 1.7–2.7 s, half scale at 2.2–2.7 s, fade at 3.2–3.7 s, then Close at
		// 3.7 s.
		DOTween.Sequence ()
			.AppendInterval(1.7f)
			.Append(hearthImage.transform.DOMove(hearthEndTrasnform.position, 1.0f, false))
			.Join(DOTween.Sequence()
				.AppendInterval(0.5f)
				.Append(hearthImage.transform.DOScale(.5f, .5f))
				.AppendInterval(0.5f)
				.Append(hearthImage.DOFade(0, .5f)))
				.AppendCallback(Close);
	}

	public static void Show(Vector3 wpos)
	{
		Open();
		var screenPoint = Camera.main.WorldToScreenPoint(wpos);
		instance.AnimateToEnd(screenPoint);
	}
}
