/*
 * Fills one chapter page of the stages menu. A caller passes a chapter, its index and the furthest
 * reachable stage to Contructor. Contructor rebuilds a fixed row of stage slots, switches on the
 * matching pagination child, and writes the title and clue counts. The chapter is kept in a field
 * so ShowClues can later open the clues menu for it. Enter and exit animations use two Animator
 * triggers, and both are cleared before either is set.
 */
using System.Linq;
using DefaultNamespace;
using Setups.Stages;
using Menus.MainMenu.Clues;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;

public class ChapterDisplay : MonoBehaviour
{
    /// <summary>
    /// Every chapter gets exactly this many slots. A slot past the end of the chapter's stages
    /// receives a null stage and shows as locked.
    /// </summary>
    private const int MAX_STAGES = 8;

    [Header("Tigle")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI preTitleText;
    
    [Header("Stage Display")]
    [SerializeField] private Transform stageDisplaysContainer;
    [SerializeField] private SingleStageDisplay stageDisplayPrefab;
    
    [Header("Clues")]
    [SerializeField] private TextMeshProUGUI cluesFoundText;
    [SerializeField] private TextMeshProUGUI totalCluesText;
    [SerializeField] private Transform       paginationTransform;

    [Header("Others")]
    [SerializeField] private Button          showCluesButton;
    
    [Header("Debug")]
    [ShowInInspector, DisableInEditorMode] private Chapter chapter;

    public List<SingleStageDisplay> stageDisplayList = new List<SingleStageDisplay>();

    /// <summary>
    /// Destroys every current slot object and empties the list, so a repeated Contructor call does
    /// not stack a second row of slots.
    /// </summary>
    private void ClearChilds()
    {
        for (int i = stageDisplaysContainer.childCount - 1; i >=0 ; i--)
        {
            Destroy(stageDisplaysContainer.GetChild(i).gameObject);
        }
        stageDisplayList.Clear();
    }

    public void Contructor(Chapter chapter, int chapterIndex, Stage lastFinalizedStage)
    {

        ClearChilds();

        // Only the child whose position equals chapterIndex is switched on. Children without the
        // component are skipped.
        for (var i = 0; i < paginationTransform.childCount; i++)
        {
            var component = paginationTransform.GetChild(i).GetComponent<PaginationShit>();
            if (component)
            {
                component.isOn = (i == chapterIndex);
            }
        }

        name = chapter.title;
        this.chapter = chapter;
        preTitleText.text = chapter.indexName;
        titleText.text = chapter.title;
        
        for (var levelIndex = 0; levelIndex < MAX_STAGES; levelIndex++)
        {
            var singleStageDisplay = Instantiate(stageDisplayPrefab, stageDisplaysContainer, false);
            stageDisplayList.Add(singleStageDisplay);
            Stage stage = null;
            if (chapter.stages.Length > levelIndex)
            {
                stage = chapter.stages[levelIndex];
            }

            // A slot is unlocked when it has a stage whose build index is at or before the
            // furthest reachable stage. With lastFinalizedStage at build 10, stages 9 and 10 are
            // open and 11 is locked. A null lastFinalizedStage opens every real stage.
            bool isAvailable = stage != null &&
                               (lastFinalizedStage == null || stage.buildIndex <= lastFinalizedStage.buildIndex);
            singleStageDisplay.Constructor(stage, chapter, chapterIndex, levelIndex, isAvailable);
        }

        // Counts the stages whose clue is found and pads the number to two digits, so 3 found of 8
        // reads "03" over "/08".
        cluesFoundText.text = chapter.stages.Count(s=>s.scoreData.clueFound).ToString("00");
        totalCluesText.text = "/" + chapter.stages.Length.ToString("00");
    }
    
    private void Start()
    {
        showCluesButton.onClick.AddListener(ShowClues);
    }
    
    public void ShowClues()
    {
        // The clues menu opens only when at least one stage of this chapter has its clue found;
        // otherwise the click does nothing.
        if (chapter.stages.Any(stage => stage.scoreData.clueFound))
        {
            ChapterCluesFoundMenu.Show(chapter);

        }
    }

    public void RunEnterAnimation()
    {
        ResetAnimTriggers();
        GetComponent<Animator>().SetTrigger("onEnter");
    }
    
    public void RunExitAnimation()
    {
        ResetAnimTriggers();
        GetComponent<Animator>().SetTrigger("onExit");
    }

    /// <summary>
    /// Clearing both triggers first keeps a trigger left unconsumed by an earlier call from firing
    /// after the new one.
    /// </summary>
    void ResetAnimTriggers()
    {
        GetComponent<Animator>().ResetTrigger("onEnter");
        GetComponent<Animator>().ResetTrigger("onExit");
    }

}
