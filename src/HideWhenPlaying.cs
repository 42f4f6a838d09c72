/*
 * Removes a car placed in the scene at load time. In multiplayer, a car with a PhotonView owned by
 * this client is destroyed over the network, and one owned by another client is only deactivated.
 * In single player the car is simply deactivated. Each of these paths clears the reference. A
 * multiplayer car without a PhotonView is left untouched and keeps its reference.
 */
using Photon.Pun;
using UnityEngine;

public class HideWhenPlaying : MonoBehaviour
{
    public RCC_CarControllerV3 carToEdit;

    // non-serialized
    
    private string _singleMultiPref;
    
    void Awake ()
    {
        _singleMultiPref = PlayerPrefs.GetString(GamePrefs.Single_Multi_Pref, GameProperties.SinglePlayer);
        
        if (carToEdit)
        {
            if (_singleMultiPref == GameProperties.MultiPlayer)
            {
                if (carToEdit.TryGetComponent(out PhotonView pV))
                {
                    if (pV.IsMine)
                    {
                        PhotonNetwork.Destroy(pV);
                        
                        carToEdit = null;
                    }
                    else
                    {
                        carToEdit.gameObject.SetActive(false);
                        carToEdit = null;
                        
                    }
                }
            }
            else
            {
                carToEdit.gameObject.SetActive(false);
                
                carToEdit = null;
            }            
        }
    }
}
