/*
 * Empty component that Unity also runs in edit mode, not only in Play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AddCustomProbes : MonoBehaviour
{
}
