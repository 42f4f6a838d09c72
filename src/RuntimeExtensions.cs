/*
 * GameObject helpers: destroying a component of a type if the object has one, and setting an
 * object's active state with its CanvasGroup's alpha and input flags in one call.
 */
using UnityEngine;

public static class RuntimeExtensions
{
    public static void RemoveComponent<T>(GameObject gameObject) where T : Component
    {
        if (gameObject.TryGetComponent(out T component))
        {
            Object.Destroy(component);
        }
    }

    /// <summary>
    /// Sets the object's active state and its CanvasGroup's alpha, interactable and blocksRaycasts.
    /// </summary>
    public static void SetGameObjectAndCanvasGroupState(this GameObject gameObject, bool active, float alpha, bool interactable, bool blocksRaycasts)
    {
        gameObject.SetActive(active);
        // A CanvasGroup is required; without one the next line throws after SetActive has already
        // taken effect.
        CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
        canvasGroup.alpha = alpha;
        canvasGroup.interactable = interactable;
        canvasGroup.blocksRaycasts = blocksRaycasts;
    }
}
