using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// One per scene: makes menus from the scene's prefabs and keeps the stack of open menus, the
/// last one on top.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public static MenuManager instance { get; private set; }

    [SerializeField] private Menu[] menuPrefabs;

    [Inject] private DiContainer container;

    private readonly List<Menu> menuStack = new List<Menu>();
    private readonly Subject<Menu> menuClosedSubject = new Subject<Menu>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Made through the container so the menu's [Inject] members are filled before it awakes.
    /// </summary>
    public T CreateInstance<T>() where T : Menu
    {
        var prefab = menuPrefabs.OfType<T>().FirstOrDefault();
        if (prefab == null)
        {
            throw new InvalidOperationException("No menu prefab of type " + typeof(T));
        }

        return container.InstantiatePrefabForComponent<T>(prefab, transform);
    }

    public void OpenMenu(Menu menu)
    {
        // Reopening an open menu moves it to the top.
        menuStack.Remove(menu);
        menuStack.Add(menu);

        UpdateMenusUnderneath();
    }

    public void CloseMenu(Menu menu)
    {
        // A menu closed twice (or already destroyed) is reported only the first time.
        if (menu == null || !menuStack.Remove(menu)) return;

        if (menu.DestroyWhenClosed)
        {
            Destroy(menu.gameObject);
        }
        else
        {
            menu.gameObject.SetActive(false);
        }

        UpdateMenusUnderneath();

        menuClosedSubject.OnNext(menu);
    }

    public IObservable<Menu> OnMenuClosedAsObservable()
    {
        return menuClosedSubject;
    }

    /// <summary>
    /// From the top down, menus are shown until one with DisableMenusUnderneath; every menu under
    /// that one is hidden.
    /// </summary>
    private void UpdateMenusUnderneath()
    {
        var visible = true;
        for (var i = menuStack.Count - 1; i >= 0; i--)
        {
            menuStack[i].gameObject.SetActive(visible);
            if (menuStack[i].DisableMenusUnderneath) visible = false;
        }
    }

    private void Update()
    {
        if (menuStack.Count == 0) return;

        // A disabled top menu (e.g. during its close animation) gets no input.
        var top = menuStack[menuStack.Count - 1];
        if (!top.enabled) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            top.OnBackPressed();
        }

        top.MyUpdate();
    }
}
