/*
 * Cycles the menu background through the images forever. After each delay it picks a random
 * different image, fades the current one out while fading the chosen one in, and waits for the
 * fade to finish before counting the next delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainMenuBackgroundTransition : MonoBehaviour
{
    [SerializeField] Image[] images;
    [SerializeField] float delayToNextImage;
    [SerializeField] float transitionTime;

    Image currentImage;
    Image nextImage;

    IEnumerator Start()
    {
        currentImage = images[0];

        while (true)
        {
            yield return new WaitForSeconds(delayToNextImage);

            nextImage = GetNextImage();

            // OnComplete swaps in the new image before the next loop, so the next pick avoids the
            // image now showing.
            yield return DOTween.Sequence().
                Append(currentImage.DOFade(0f, transitionTime)).
                Join(nextImage.DOFade(1, transitionTime)).
                OnComplete(() => currentImage = nextImage).
                WaitForCompletion();
        }
    }

    private Image GetNextImage()
    {
        Image image;

        // Draws again until it finds a non-null image other than the current one, so the array
        // needs at least two non-null images for this loop to end.
        do
        {
            int index = Random.Range(0, images.Length);
            image = images[index];
        } while (image == null || image == currentImage);

        return image;
    }
}
