/*
 * Runs the chapter book. Start builds one ChapterDisplay per chapter, stacked so that chapter 0 is
 * on top, then either jumps to a requested page or staggers the chapters in. A page turn plays
 * exit animations on the chapters above the target, or enter animations on the chapters being
 * brought back. Turns come from swipes read in MyUpdate or from the tab buttons. Every turn shares
 * currentPage and instantiatedChapters, and the static initialPage lets a caller pick the opening
 * page once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AudioSystem;
using DG.Tweening;
using JetBrains.Annotations;
using Setups.Stages;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

public class StagesMenu : SimpleMenu<StagesMenu>
{
    [Header("Chapter display")]
    [SerializeField] private ChapterDisplay chapterDisplayPrefab;
    [SerializeField] private Transform      chapterDisplayContainer;

    [Header("Sound effects")]
    [FormerlySerializedAs("nextPageAudio")] [SerializeField] private AudioGroup nextPageSound;
    
    [Header("Actions")]
    [SerializeField] private Button closeButton;
    
    [Header("Animation")]
    [SerializeField] private GameObject backgroundPaperGameObject;

    public int currentPage;
    public List<ChapterDisplay> instantiatedChapters = new List<ChapterDisplay>();
    /// <summary>
    /// A value of 0 or more is consumed by the next Start and then reset to -1, so it applies to
    /// one opening only.
    /// </summary>
    public static int initialPage = -1;

    /// <summary>
    /// Holds the swipe start in viewport coordinates. A zero value means no start has been
    /// recorded, and CalculateSwype then ignores the release.
    /// </summary>
    Vector2 init;
    private AllStages allStages;


    /// <summary>
    /// Zenject supplies allStages here, and InstantiateChapters in Start reads it.
    /// </summary>
    [Inject]
    public void Constructor(AllStages allStages)
    {
        this.allStages = allStages;
    }

    private IEnumerator Start()
    {
        // Removes any ChapterDisplay objects already under the menu, including inactive ones,
        // before building fresh ones.
        GetComponentsInChildren<ChapterDisplay>(true).ForEach(cd => Destroy(cd.gameObject));

        closeButton.onClick.AddListener(Close);
        backgroundPaperGameObject.SetActive(false);
        closeButton.GetComponent<CanvasGroup>().alpha = 0;
        
        InstantiateChapters();

        if (initialPage >= 0)
        {
            TabWithAnim(initialPage);
            initialPage = -1;
        }
        else
        {
            instantiatedChapters.ForEach(c =>
            {
                c.gameObject.SetActive(false); 
            });
            var count = 0;
            // Reveals the chapters from the bottom one up. Each wait grows by 0.05 s, so four
            // chapters appear after cumulative waits of 0, 0.05, 0.15 and 0.30 s.
            for (int i = instantiatedChapters.Count -1; i >= 0; i--)
            {
                yield return new WaitForSeconds(count*0.05f);
                instantiatedChapters[i].gameObject.SetActive(true);
                instantiatedChapters[i].RunEnterAnimation();
                count++;
            }
        }
        
        closeButton.GetComponent<CanvasGroup>().DOFade(1, 0.25f).OnComplete(() =>
        {
            backgroundPaperGameObject.SetActive(true);
        });
    }

    public override void MyUpdate()
    {
        // An active touch takes precedence, and the return keeps the mouse checks from also firing
        // in the same frame.
        if (Input.touchCount > 0)
        {
            var theTouch = Input.GetTouch(0);
            
            
            switch (theTouch.phase)
            {
                case TouchPhase.Began:
                {
                    init = Camera.main.ScreenToViewportPoint(theTouch.position);
                    break;
                }
                case TouchPhase.Ended:
                {
                    CalculateSwype(theTouch.position);
                    break;
                }
            }
            return;
        }
        
        if (Input.GetMouseButtonDown(0))
        {
            init = Camera.main.ScreenToViewportPoint(Input.mousePosition);
        }
        if (Input.GetMouseButtonUp(0))
        {
            CalculateSwype(Input.mousePosition);
        }
    }
    protected override void RunCloseAnimation(Action onCompleted)
    {
        // Replaces the base close animation entirely. The chapters run their exit animations, and
        // the completion callback fires after a fixed one second, tied to this object's lifetime.
        enabled = false;
        closeButton.GetComponent<CanvasGroup>().DOFade(0, 0.25f);
        backgroundPaperGameObject.SetActive(false);
        instantiatedChapters.ForEach(c=>{ c.RunExitAnimation();});
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
        {
            if (onCompleted != null) onCompleted();
        }).AddTo(this);
    }

    private void CalculateSwype(Vector2 endPoint)
    {
        if (init == Vector2.zero) return;
            
        Vector2 end = Camera.main.ScreenToViewportPoint(endPoint);
        
        // For example, a drag from (0.2, 0.5) to (0.5, 0.55) gives vector (0.3, 0.05) and distance
        // about 0.30. That counts as a rightward swipe, so NextTab is called.
        var swypeDistance = Vector2.Distance(init, end);
        var   swypeVector   = end - init;
        var   isSwipe       = swypeDistance >= 0.2f && Mathf.Abs(swypeVector.x) > Mathf.Abs(swypeVector.y);

        // Only a mostly horizontal swipe of enough length turns the page; non-positive x counts as
        // previous.
        var isRightward = swypeVector.x > 0;

        if (isSwipe)
        {
            if (isRightward)
            {
                NextTab();
            }
            else
            {
                PreviousTab();
            }
        }
    }

    private void InstantiateChapters()
    {
        // Picks the stage with the lowest build index that is not yet completed, across all
        // chapters. It is null once every stage is completed, which ChapterDisplay treats as
        // everything unlocked.
        var longestStage = allStages.chapters.SelectMany(c=> c.stages).OrderBy(s => s.buildIndex).FirstOrDefault(stage => !stage.completed); 
        
        // Instantiating from the last chapter down makes chapter 0 the final sibling, so it draws
        // on top. Reverse then makes each list index equal its chapter index: for three chapters
        // the siblings run 2, 1, 0 and the list becomes 0, 1, 2.
        for (var chapterIndex = allStages.chapters.Length - 1; chapterIndex >= 0; chapterIndex--)
        {
            var chapter = Instantiate(chapterDisplayPrefab, chapterDisplayContainer, false);
            instantiatedChapters.Add(chapter);
            chapter.Contructor(allStages.chapters[chapterIndex], chapterIndex, longestStage);
        }
            
        instantiatedChapters.Reverse();
    }

    [ButtonGroup("tabs")]
    private void NextTab()
    {
        // Wraps from the last page back to page 0.
        var targetPage = currentPage + 1;
        if (targetPage >= instantiatedChapters.Count)
        {
            targetPage = 0;
        }
        
        TabWithAnim(targetPage);
    }
    
    
    [ButtonGroup("tabs")]
    private void PreviousTab()
    {
        var targetPage = currentPage -1;
        if (targetPage < 0)
        {
            targetPage = instantiatedChapters.Count - 1;
        }
        
        TabWithAnim(targetPage);
    }

    private void TabWithAnim(int targetPage)
    {
        // Going forward from page 0 to 2 exits chapters 0 and 1 to uncover chapter 2. Going back
        // from 2 to 0 re-enters chapters 0 and 1. Equal pages animate nothing but still play the
        // sound.
        if (targetPage > currentPage)
        {
            instantiatedChapters.Skip(currentPage).Take(targetPage - currentPage).ForEach(c=>c.RunExitAnimation());
        }
        else
        {
            instantiatedChapters.Skip(targetPage).Take(currentPage - targetPage).ForEach(c=>c.RunEnterAnimation());
        }
        
        currentPage = targetPage;

        nextPageSound.Play();
    }

    public static int BuildIndexToStageIndex(int buildIndex)
    {
        // build #3 has index 0
        return buildIndex - 3;
    }

    public static int BuildIndexToChapterIndex (int buildIndex)
    {
        var stageIndex = BuildIndexToStageIndex(buildIndex);
        // Groups stage indices in runs of eight: build 13 is stage 10 and chapter 1, and build 2
        // gives stage -1 and chapter -1.
        return Mathf.FloorToInt(stageIndex / 8.0f);
    }
}
