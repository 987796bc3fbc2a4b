/*
 * Provides a per-type singleton base for menus. Each concrete Menu<T> keeps its own static
 * instance, which Awake sets and OnDestroy clears, and the static Open and Close act on it. Open
 * creates the menu through MenuManager on first use or reactivates it, registers it, then plays
 * its open animation and sound. Close plays the hide animation and tells MenuManager to close the
 * menu only once that animation finishes. Animations prefer an Animation clip whose name ends in
 * show or hide, and otherwise fall back to a quarter-second CanvasGroup fade.
 */
using System;
using AudioSystem;
using DG.Tweening;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using JetBrains.Annotations;

/// <summary>
/// T must be the deriving class itself, so the cast in Awake and the static instance are typed to
/// the concrete menu.
/// </summary>
public abstract class Menu<T> : Menu where T : Menu<T>
{
    private const string OPEN_CLOSE_GROUP = "Open Close Audio Settings";
    
    [Title ("Open")]
    [BoxGroup (OPEN_CLOSE_GROUP)]
    [SerializeField]
    private bool            useDefaultOpenSound;
    
    [BoxGroup (OPEN_CLOSE_GROUP)]
    [HideIf ("useDefaultOpenSound")]
    [SerializeField]
    private AudioGroup m_customOpenSound;

    [Title ("Close")]
    [BoxGroup (OPEN_CLOSE_GROUP)]
    [SerializeField]
    private bool            useDefaultCloseSound;
    
    [BoxGroup (OPEN_CLOSE_GROUP)]
    [HideIf ("useDefaultCloseSound")]
    [SerializeField]
    private AudioGroup m_customCloseSound;
    
    public static T instance { get; private set; }

    /// <summary>
    /// When the default flag is set, the sound comes from AudioManager's "menu-open" group and the
    /// serialized custom group is ignored.
    /// </summary>
    public AudioGroup openSound => useDefaultOpenSound ? AudioManager.instance.GetAudioGroupOrEmpty("menu-open") : m_customOpenSound;
    public AudioGroup closeSound => useDefaultCloseSound ? AudioManager.instance.GetAudioGroupOrEmpty("menu-close") : m_customCloseSound;

    protected virtual void Awake()
    {
        instance = (T) this;
    }

    protected virtual void OnDestroy()
    {
        instance = null;
    }

    [ButtonGroup ("OpenClose")]
    [Button ("Open", ButtonSizes.Small)]
    [DisableInEditorMode]
    private void InternalShow ()
    {
        Open();
    }
    
    [ButtonGroup ("OpenClose")]
    [Button ("Close", ButtonSizes.Small)]
    [DisableInEditorMode]
    private void InternalClose ()
    {
        Close();
    }
    
    /// <summary>
    /// Later calls reuse the existing instance instead of creating another. The open sound starts
    /// right away, alongside the animation.
    /// </summary>
    protected static void Open()
    {
        if (instance == null)
        {
            instance = MenuManager.instance.CreateInstance<T>();
        }
        else
        {
            instance.gameObject.SetActive(true);
        }
            
        MenuManager.instance.OpenMenu (instance);

        instance.RunOpenAnimation();
        instance.openSound.Play();
    }

    protected static void Close()
    {
        if (instance == null)
        {
            Debug.LogErrorFormat("Trying to close menu {0} but Instance is null", typeof(T));
            return;
        }

        instance.RunCloseAnimation(() =>
        {
            // Reads instance when the animation ends.
            MenuManager.instance.CloseMenu(instance);
        });
        
        // The close sound starts immediately, while MenuManager.CloseMenu waits for the animation
        // to end.
        instance.closeSound.Play();
    }
    
    [ButtonGroup ("Menu animation")]
    [DisableInEditorMode]
    protected virtual void RunOpenAnimation()
    {
        var component = gameObject.GetComponent<Animation>();
        if (component != null)
        {
            foreach (AnimationState state in component)
            {
                if (state.name.EndsWith("show", StringComparison.OrdinalIgnoreCase))
                {
                    component.Play(state.name);
                    return;    
                }       
            }
        }

        // Alpha is forced to 0 before fading, so a menu reopened after a fade-out starts hidden
        // rather than at full opacity.
        var cg = gameObject.GetOrAddComponent<CanvasGroup>();
        cg.alpha = 0;
        cg.DOFade(1, 0.25f);
    }
    
    
    [ButtonGroup ("Menu animation")]
    [DisableInEditorMode]
    private void RunCloseAnimation()
    {
        RunCloseAnimation(null);
    }

    protected virtual void RunCloseAnimation([CanBeNull] Action onCompleted)
    {
        var component = gameObject.GetComponent<Animation>();
        if (component != null)
        {
            foreach (AnimationState state in component)
            {
                if (state.name.EndsWith("hide", StringComparison.OrdinalIgnoreCase))
                {
                    component.Play(state.name);
                    // Completion is timed to the clip's length. AddTo ties the timer to the
                    // instance, so the timer is disposed if that object is destroyed first.
                    Observable.Timer(TimeSpan.FromSeconds(state.length)).Subscribe(_ =>
                    {
                        if (onCompleted != null) onCompleted();
                    }).AddTo(instance);
                    return;    
                }       
            }
        }
        
        gameObject.GetOrAddComponent<CanvasGroup>().DOFade(0, 0.25f).OnComplete(() =>
        {
            if (onCompleted != null) onCompleted();
        });
    }
    
    public IObservable<Unit> OnClosedAsObservable()
    {
        // Completes after the first menu of type T that MenuManager reports as closed, emitting a
        // single Unit.
        return MenuManager.instance.OnMenuClosedAsObservable().First(menu => menu is T).AsSingleUnitObservable();
    }

    public override void OnBackPressed()
    {
        Close();
    }
}

public abstract class Menu : MonoBehaviour
{
    [BoxGroup ("Menu")]
    [Tooltip ("Disable menus that are under this one in the stack")]
    public bool DisableMenusUnderneath;

    [BoxGroup ("Menu")]
    [Tooltip ("Destroy the Game Object when menu is closed (reduces memory usage)")]
    public bool DestroyWhenClosed = true;

    void Update()
    {
        
    }

    public abstract void OnBackPressed();
    public virtual void MyUpdate() { }
}
