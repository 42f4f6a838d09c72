using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sets the Photon app version from the online settings document.
/// </summary>
public class PUNAppVersion : MonoBehaviour
{
    readonly string _pathToJsonFolder = "https://games.example/wp-content/uploads/games";

    void Start()
    {
        StartCoroutine(GetRequest(_pathToJsonFolder + "/webgl/docs/cars-multiplayer.json"));
    }

    IEnumerator GetRequest(string uri)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // Any failed request keeps the default; only a successful response body is parsed.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("'AppSettings.AppVersion' set to Default");
            }
            else
            {
                string photonAppVersion = JsonUtility.FromJson<MaxConnectedPlayers>(webRequest.downloadHandler.text).photonAppVersion;
                // Clients with different app versions do not see each other's rooms, so this must
                // run before connecting.
                PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = photonAppVersion;
            }
        }
    }
}
