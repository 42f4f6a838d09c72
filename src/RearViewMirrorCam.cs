/*
 * Drives a mirrored rear-view camera. It renders into a RenderTexture shown on the GameManager's
 * RawImage and flips its image sideways by scaling the projection's x by -1. It inverts culling
 * while it renders, and GameManager's mirror-visibility event turns it on and off.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class RearViewMirrorCam : MonoBehaviour
{
    [Space(10)]
    [SerializeField] private RenderTexture renderTexture;
    private Camera _rearViewCamera;
    private RawImage _rearViewRawImage;

    private void Awake()
    {
        if (GameManager.SingleMultiPref == GameProperties.SinglePlayer)
        {
            // In single player the PhotonView is removed. In multiplayer, copies the local player
            // does not own are disabled, so only the local car's mirror renders.
            RuntimeExtensions.RemoveComponent<PhotonView>(gameObject);
        }

        if (GameManager.SingleMultiPref == GameProperties.MultiPlayer && !PhotonView.Get(this).IsMine)
        {
            enabled = false;
        }
    }

    private void OnEnable()
    {
        _rearViewCamera = GetComponent<Camera>();
        _rearViewCamera.targetTexture = renderTexture;

        foreach (var gO in GameManager.InitialRootGameObjectsList)
        {
            if (gO.TryGetComponent(out GameManager gm))
            {
                _rearViewRawImage = gm.RearView_RawImage;
                _rearViewRawImage.texture = renderTexture;
            }
        }

        // Subscribed here and removed in OnDisable, so a disabled mirror ignores the event.
        GameManager.OnMirrorTexVisibilityChange += Update_RearViewCamera;
    }

    private void OnDisable()
    {
        GameManager.OnMirrorTexVisibilityChange -= Update_RearViewCamera;
    }

    private void Start()
    {
        // Get the regular projection
        Matrix4x4 mat = GetComponent<Camera>().projectionMatrix;
        // Invert it
        mat *= Matrix4x4.Scale(new Vector3(-1, 1, 1));
        GetComponent<Camera>().projectionMatrix = mat;
    }

    private void Update_RearViewCamera(bool camEnabled)
    {
            _rearViewCamera.enabled = camEnabled;
    }

    private bool normalCulling;

    private void OnPreRender()
    {
        // The mirrored projection reverses triangle winding. Culling is flipped only for this
        // camera's render, and the previous setting is restored in OnPostRender.
        normalCulling = GL.invertCulling;
        GL.invertCulling = true;
    }

    private void OnPostRender()
    {
        GL.invertCulling = normalCulling;
    }
}
