/*
 * Loads the next single-player level through Addressables: a UI call shows a loading message, the
 * active scene's trailing number picks the next scene, and a coroutine loads it while writing
 * progress to a text field. The file also holds GameEventManager, a struct of static events that
 * lobby code raises on entering and leaving.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

/// <summary>
/// This script is used on the levels of the single player game version.
/// It allows the player to load the next level;
/// </summary>
public class LoadNextMap : MonoBehaviour
{
    private AsyncOperationHandle<SceneInstance> m_SceneLoadOpHandle;
    [SerializeField] TMP_Text debugTxt = null;

    public void Call_Load_NextLevel_SinglePlayer()
    {
        debugTxt.text = "Loading ...";
        Load_NextLevel_SinglePlayer();
    }

    IEnumerator LoadScene_SinglePlayer(string sceneName)
    {
        // The download size is queried first, and the query handle is released as soon as its
        // result is read; a size of 0 means nothing needs downloading.
        var getDownloadSize = Addressables.GetDownloadSizeAsync(sceneName);
        yield return getDownloadSize;
        long downloadSize = getDownloadSize.Result;
        Addressables.Release(getDownloadSize);

        if (downloadSize > 0)
        {
            m_SceneLoadOpHandle = Addressables.LoadSceneAsync(sceneName, LoadSceneMode.Single, activateOnLoad : true, 100);

            while (!m_SceneLoadOpHandle.IsDone)
            {
                float progress = m_SceneLoadOpHandle.PercentComplete;

                // Between 10% and 90% the percentage is shown, so 0.456 becomes "Loading: 45%";
                // near either end the plain message stays.
                if (progress > 0.1f && progress < 0.9f)
                {
                    debugTxt.text = string.Format("Loading: {0}%", (int)(progress * 100));
                }
                else
                {
                    debugTxt.text = "Loading ...";
                }
                yield return null;
            }
        }
        else
        {
            debugTxt.text = "Loading ...";
            // Nothing needs downloading here, so the load starts without storing its handle or
            // reporting progress.
            Addressables.LoadSceneAsync(sceneName, LoadSceneMode.Single, activateOnLoad : true, 100);
        }
    }

    /// <summary>
    /// Load next Level
    /// </summary>
    void Load_NextLevel_SinglePlayer()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;
        currentSceneName = new StringBuilder(currentSceneName).Replace("Game", "").ToString();

        int currentSceneNumber;
        // For "SRP3M_scene7Game", removing "Game" leaves "SRP3M_scene7"; "e7" fails to parse, so
        // the last character gives 7, and "SRP3M_scene8Game" is loaded, or "SRP3M_scene1Game" when
        // the list holds 7 maps.
        if (int.TryParse(currentSceneName.Substring(currentSceneName.Length - 2, 2), out currentSceneNumber) == false)
        {
            if (int.TryParse(currentSceneName.Substring(currentSceneName.Length - 1, 1), out currentSceneNumber) == false)
            {
                currentSceneNumber = 0;
            }
        }

        if (currentSceneNumber == GameProperties.AllMapScenesList.Count)
        {
            currentSceneNumber = 0;
        }

        StartCoroutine(LoadScene_SinglePlayer($"SRP3M_scene{currentSceneNumber + 1}Game"));
    }
}

public struct GameEventManager
{
    public static event System.Action OnEnterLobbyScene;
    public static event System.Action OnLeavingLobbyScene;

    public static void TriggerEnterLobby()
    {
        // With no subscriber the null-conditional call does nothing.
        OnEnterLobbyScene?.Invoke();
    }

    public static void TriggerLeavingLobby()
    {
        OnLeavingLobbyScene?.Invoke();
    }
}
