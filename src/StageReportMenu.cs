/*
 * Pre-play report for a chosen stage. Show opens it with the stage and its saved score, striking
 * through finished goals and lighting one skull per point. Play starts the stage when the player
 * has lives and otherwise opens the out-of-lives menu.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class StageReportMenu : Menu<StageReportMenu>
{
	[SerializeField]
	private TextMeshProUGUI levelTitleText = default;

	[Header("Stage Report texts")]
	[SerializeField]
	private TextMeshProUGUI levelFinishText = default;
	[SerializeField]
	private TextMeshProUGUI clueFoundText = default;
	[SerializeField]
	private TextMeshProUGUI allEnemiesDeadText = default;

	[Header("Actions")]
	[SerializeField]
	private Button closeButton = default;
	[SerializeField]
	private Button playButton = default;

	[Header("Others")]
	[SerializeField]
	private GameObject[] skulls = default;
	[SerializeField]
	private AudioSystem.AudioGroup playSound = default;

	private StageScoreData scoreData;
	private Setups.Stages.Stage stage;

	[Inject]
	private Inventory inventory = default;

	void Start()
	{
		playButton.onClick.AddListener(Play);
		closeButton.onClick.AddListener(Close);
	}

	void UpdateReport ()
	{
		if (scoreData.finished)
		{
			levelFinishText.fontStyle = FontStyles.Strikethrough;
		}
		if (scoreData.killedAllZombies)
		{
			allEnemiesDeadText.fontStyle = FontStyles.Strikethrough;
		}
		if (scoreData.clueFound)
		{
			clueFoundText.fontStyle = FontStyles.Strikethrough;
		}

		// Exactly three skulls are expected; a score of 2 lights skulls 0 and 1.
		for (int i = 0; i < 3; i++)
		{
			skulls[i].SetActive(scoreData.score > i);
		}
	}

	public void Play()
	{
		if (inventory.life > 0)
		{
			// Plays the sound, then keeps its audio source alive through the scene load and
			// destroys its GameObject on the first frame it stops playing.
			playSound.Play ();

			// Guarda sons em atividade
			playSound.audioSource
				.UpdateAsObservable()
				.First(_ => !playSound.audioSource.isPlaying)
				.Subscribe(_ =>
				{
					Destroy(playSound.audioSource.gameObject);
				})
				.AddTo(playSound.audioSource);
			DontDestroyOnLoad(playSound.audioSource);

			SceneLoader.LoadScene(stage.buildIndex);
		}
		else
		{
			Menus.MainMenu.YourLifeIsOverMainMenu.Show();
		}
	}

	//--------------
	// STATIC
	//--------------

	public static void Show(Setups.Stages.Stage stage, StageScoreData stageScoreData, int index)
	{
		// Data is assigned after Open, and UpdateReport must follow because it reads scoreData.
		Open();

		instance.scoreData = stageScoreData;
		instance.stage = stage;
		instance.UpdateReport();
		// index is zero-based, so index 0 shows Level 1.
		instance.levelTitleText.text = "Level " + (index + 1);
	}
}
