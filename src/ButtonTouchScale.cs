/*
 * Shrinks a UI target while it is pressed and eases it back on release. The pointer handlers only
 * set a target scale factor; Update animates localScale toward defaultScale times that factor.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonTouchScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField, LabelText("Optional target transform")]
    private Transform targetTransform;
    
    [SerializeField]
    private float pressedScale = 0.9f;
    [SerializeField]
    private float animationSpeed = 15;

    private Vector3 defaultScale;
    private float targetScale = 1;

    private Button button;
    
    private void Awake()
    {
        if (targetTransform == null)
        {
            targetTransform = transform;
        }
        
        defaultScale = targetTransform.localScale;
        button = GetComponent<Button>();
        if (!button && targetTransform != null)
        {
            button = targetTransform.GetComponent<Button>();
        }
    }

    private void Update()
    {
        // Lerping by deltaTime × speed gives an exponential ease: at 60 fps and speed 15, each
        // frame closes a quarter of the remaining gap.
        targetTransform.localScale = Vector3.Lerp(
            targetTransform.localScale,
            defaultScale * targetScale,
            Time.deltaTime * animationSpeed);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A missing or non-interactable button never shrinks.
        if (button && button.interactable)
        {
            targetScale = pressedScale;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        targetScale = 1;
    }
}
