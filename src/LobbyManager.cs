/*
 * Sets the app frame rate on wake and takes part in the GameEventManager lobby events: it
 * subscribes on enable, raises the enter event at start and raises the leaving event on disable.
 */
using UnityEngine;

public class LobbyManager : MonoBehaviour
{
    private void Awake()
    {
        Application.targetFrameRate = GameManager.AppTargetFrameRate;
    }

    public void OnEnable()
    {
        GameEventManager.OnEnterLobbyScene += EnteredTheCurrentScene;
        GameEventManager.OnLeavingLobbyScene += LeftTheCurrentScene;
    }

    private void Start()
    {
        GameEventManager.TriggerEnterLobby();
    }

    public void OnDisable()
    {
        // Raised before unsubscribing so this object's own handler still receives it.
        GameEventManager.TriggerLeavingLobby();

        GameEventManager.OnEnterLobbyScene -= EnteredTheCurrentScene;
        GameEventManager.OnLeavingLobbyScene -= LeftTheCurrentScene;
    }

    private void EnteredTheCurrentScene()
    {
    }

    private void LeftTheCurrentScene()
    {
    }
}
