/*
 * Displays a found clue: Show opens the menu and fills the image, title and body from the given
 * ClueFile, and the close button, wired once in Start, closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class ClueFoundMenu : Menu<ClueFoundMenu>
{
	[Space]
	[SerializeField]
	private Transform clueFoundTransform;

	[SerializeField]
	private CanvasGroup rootCanvasGroup;
	
	[Header("Clue Container")]
	[SerializeField]
	private Image clueImage;

	[SerializeField]
	private TextMeshProUGUI titleText;

	[SerializeField]
	private Text bodyText;
	
	[Header("Misc")]
	[SerializeField]
	private CanvasGroup containerCanvasGroup;

	[SerializeField]
	private Button closeButton;

	private void Start()
	{
		closeButton.onClick.AddListener(Close);
	}

	public static void Show(ClueFile clueFile)
	{
		Open();
		// The fields are overwritten on each Show, so reopening with another clue replaces the
		// previous content.
		instance.SetClue(clueFile);
	}
	
	private void SetClue(ClueFile clueFile)
	{
		clueImage.sprite = clueFile.image;
		titleText.text = clueFile.titleText;
		bodyText.text = clueFile.bodyText;
	}
}
