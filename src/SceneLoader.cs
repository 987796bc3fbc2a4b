/*
 * Loads a scene by its build index, replacing the scenes now open.
 */
using UnityEngine.SceneManagement;

public static class SceneLoader
{
    public static void LoadScene(int buildIndex)
    {
        SceneManager.LoadScene(buildIndex);
    }
}
