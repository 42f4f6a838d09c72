using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemChecker : MonoBehaviour
{
    void Awake()
    {
        // Without an EventSystem in the scene, UI receives no clicks.
        if (!FindObjectOfType<EventSystem>()) new GameObject("EventSystem").AddComponent<EventSystem>();
    }
}
