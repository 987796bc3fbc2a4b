/*
 * Animates a heart from the screen position of a world point to a fixed target, shrinking and
 * fading it on the way, then closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BulletFoundMenu : Menu<BulletFoundMenu>
{
	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Image hearthImage;
	[SerializeField]
	private Transform hearthEndTrasnform;
	
	private void AnimateToEnd(Vector3 screenPoint)
	{
		hearthImage.transform.position = screenPoint;

		var sequence = DOTween.Sequence ();
		// The move runs from 1.7 to 2.7 s, the joined inner sequence scales to half at 2.2–2.7 s
		// and fades at 3.2–3.7 s, so Close fires at 3.7 s.
		sequence
		.AppendInterval(1.7f)
			.Append(hearthImage.transform.DOMove(hearthEndTrasnform.position, 1.0f, false))
			.Join(DOTween.Sequence()
				.AppendInterval(0.5f)
				.Append(hearthImage.transform.DOScale(.5f, .5f))
				.AppendInterval(0.5f)
				.Append(hearthImage.DOFade(0, .5f)))
				.AppendCallback(() => 
        { 
          Close();
        });
	}

	public static void Show(Vector3 wpos)
	{
		Open();
		var screenPoint = Camera.main.WorldToScreenPoint(wpos);
		instance.AnimateToEnd(screenPoint);
	}
}
