/*
 * Draws one stage slot. Constructor stores the stage and its position and sets the chapter
 * thumbnail. It shows a spinning red ring only on the slot matching MainMenu's last played chapter
 * and level, then UpdateIU renders the lock, label and score skulls. A click opens the stage
 * report only for an unlocked slot that has a stage.
 */
using JetBrains.Annotations;
using Setups.Stages;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SingleStageDisplay : MonoBehaviour, IPointerClickHandler {
    
    [SerializeField] private Image      lockImage;
    [SerializeField] private Image      thumnailImage;
    [SerializeField] private TextMeshProUGUI levelNumberText;
    [SerializeField] private GameObject[] skulls;

    private Stage stage;
    private          int levelIndex;
    private          int chapterIndex;
    private bool isAvailable;

    [Header("Red ring")]
    public Transform redRingTransform;
    [SerializeField] private float redRingSpeed = 5;

    public void Constructor([CanBeNull] Stage stage, Chapter chapter, int chapterIndex, int levelIndex, bool isAvailable)
    {
        this.stage = stage;
        this.chapterIndex = chapterIndex;
        this.levelIndex = levelIndex;
        this.isAvailable = isAvailable;

        if (chapter != null)
        {
            thumnailImage.overrideSprite = chapter.thumbnailImage;
        }

        var menu = MainMenu.instance;
        // Requires MainMenu.instance to exist when the slots are built.
        redRingTransform.gameObject.SetActive(menu.lastPlayed.chapterIndex == chapterIndex && menu.lastPlayed.levelIndex == levelIndex);
        
        UpdateIU();
    }

    private void Update()
    {
        if (redRingTransform.gameObject.activeSelf)
        {
            // Spins about the world Z axis by redRingSpeed degrees per second, since the angle is
            // scaled by frame time.
            redRingTransform.Rotate(new Vector3(0,0,1), Time.deltaTime * redRingSpeed, Space.World);
        }
    }

    public void UpdateIU()
    {
        lockImage.gameObject.SetActive(!isAvailable);

        // The label is 1-based: levelIndex 0 shows "Level 1".
        levelNumberText.text = "Level " + (levelIndex + 1);

        for (int i = 0; i < skulls.Length; i++)
        {
            // Lights the first score skulls: a score of 2 with three skulls shows the first two,
            // and a null stage hides them all.
            skulls[i].SetActive(stage != null && i < stage.scoreData.score);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isAvailable && stage != null)
        {
            StageReportMenu.Show (stage, stage.scoreData, levelIndex);
        }
    }
}
