/*
 * Runs the main menu: the scene buttons act as a single-choice selection, the load button opens
 * the chosen scene, a stage list cycles page by page, and backgrounds crossfade on a timer.
 */
using System;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScene : MonoBehaviour
{
    [SerializeField] Button[] scenesAvailableButtons;
    [SerializeField] Button loadSceneButton;
    [Space][SerializeField] GameObject[] stagesList;
    [SerializeField] Button nextStageListButton;
    [Space][SerializeField] GameObject[] backgrounds;
    
    private int sceneToLoad = -1;
    private int stageIndex;
    private GameObject curBG;

    void Start()
    {
        foreach (var b in scenesAvailableButtons)
            b.GetComponent<Image>().color = Color.clear;
        
        // The index is copied per iteration so each listener captures its own button's value.
        for(var i=0;i<scenesAvailableButtons.Length;i++)
        {
            var curIndex = i;
            var curButton = scenesAvailableButtons[i];
            curButton.onClick.AddListener(() =>
            {
                foreach (var b in scenesAvailableButtons)
                    b.GetComponent<Image>().color = (b == curButton) ? Color.white : Color.clear;
                
                // Selection maps to build index plus 3, so the first button selects scene 3; -1
                // means nothing is selected yet.
                sceneToLoad = curIndex + 3;
            });
        }
        
        loadSceneButton.onClick.AddListener(() => LoadScene(sceneToLoad));

        var lifeChanged = Dependency.GetInventory().LifeAsObservable().AsUnitObservable();
        var sceneToLoadChanged = this.ObserveEveryValueChanged(m => m.sceneToLoad).AsUnitObservable();

        // Loading requires a selection and at least one life, re-checked whenever either changes.
        Observable.Merge(lifeChanged, sceneToLoadChanged)
            .Subscribe(_ => { loadSceneButton.interactable = sceneToLoad >= 0 && Dependency.GetInventory().life > 0;}).AddTo(this);
        
        nextStageListButton.onClick.AddListener(()=> {
            stageIndex++;
            // Wraps to the first stage page after the last.
            if (stageIndex >= stagesList.Length)
                stageIndex = 0;

            for (var i = 0; i < stagesList.Length; i++)
            {
                stagesList[i].gameObject.SetActive( i == stageIndex);
            }
        });

        // Every 8 seconds the current background fades out and a random different one fades in
        // over 2 seconds; the first run treats the first background as current.
        Observable.Interval(TimeSpan.FromSeconds(8)).Subscribe(_ =>
        {
            if (curBG == null)
                curBG = backgrounds[0];

            var newBG = GetRandom(backgrounds.Where(b => b != curBG).ToArray());
            var curBGImage = curBG.GetComponent<Image>();
            var newBGImage = newBG.GetComponent<Image>();
            
            curBGImage.DOFade(0, 2);
            newBGImage.DOFade(1, 2);
            
            curBG = newBG;
        }).AddTo(this);
    }

    public void LoadScene(int sceneIndex)
    {
        SceneLoader.LoadScene(sceneIndex);
    }
    
    GameObject GetRandom(GameObject[] candidates)
    {
        // The upper bound is exclusive, so any element can be picked.
        return candidates[UnityEngine.Random.Range(0, candidates.Length)];
    } 
}
