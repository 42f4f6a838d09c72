/*
 * Moves this object above the player for the minimap. Every 0.08 s it looks for a root object
 * tagged Player, stopping once one is found. Each LateUpdate then copies the player's x, z and
 * yaw, with the height fixed at 100.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MinimapFollowTarget : MonoBehaviour
{
    private Transform target;

    void OnEnable()
    {
        InvokeRepeating(nameof(FindNewTarget), 0.1f, 0.08f);
    }

    void FindNewTarget()
    {
        if (target)
        {
            return;
        }
        else
        {
            foreach (GameObject rootObject in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (rootObject.CompareTag("Player"))
                {
                    target = rootObject.transform;
                }
            }
        }
    }

    public void LateUpdate()
    {
        if (!target) return;
        // Only the yaw follows the player; pitch and roll keep their own values.
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, target.eulerAngles.y, transform.eulerAngles.z);
        transform.position = new Vector3(target.position.x, 100, target.position.z);
    }
}
