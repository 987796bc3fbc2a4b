/*
 * Runs a timed splash: the logo shows for 2 seconds, fades out over half a second, and after a
 * 2-second pause the scene at build index 2 loads asynchronously while a slider tracks its
 * progress.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IntroScene : MonoBehaviour
{
    [SerializeField] private CanvasGroup logoSollavel;
    [Space] [SerializeField] private Slider loadingBarSlider;
    [Space] [SerializeField] private GameObject betaVersionGO;

    private IEnumerator Start()
    {
        loadingBarSlider.gameObject.SetActive(false);
        loadingBarSlider.value = 0;
            
        yield return DOTween.Sequence().AppendInterval(2).Append(logoSollavel.DOFade(0, .5f)).AppendInterval(2)
                .WaitForCompletion();
            
        loadingBarSlider.gameObject.SetActive(true);
        var op = SceneManager.LoadSceneAsync(2);
            
        // The slider is updated once per frame from the load operation's progress until it reports
        // done.
        while (!op.isDone)
        {
            yield return null;
            loadingBarSlider.value = op.progress;
        }
    }
}
