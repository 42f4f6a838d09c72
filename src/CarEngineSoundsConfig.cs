/*
 * Lets the local player pick an engine sound with the J key. OnEnable finds the GameManager, loads
 * the saved index (default 3), leaves only that sound object active and sets the customizer
 * dropdown to match. The first press shows the current name for 6 s. Each press while the name is
 * shown moves to the next sound, and after 0.2 s that sound is turned on, saved to PlayerPrefs and
 * named. showingEngineName links these steps.
 */
using System.Collections.Generic;
using Photon.Pun;
using SkrilStudio;
using UnityEngine;

public class CarEngineSoundsConfig : MonoBehaviour
{
    [SerializeField] private Transform engineSoundsTransform;
    public List<RealisticEngineSound> EngineSoundsList;
    private GameManager _gameManager;
    private RCC_CustomizerExample _rcc_CustomizerExample;
    private int engineSoundIndex;
    private string engineName;

    private bool showingEngineName;
    private PhotonView _photonView;

    private void OnEnable()
    {

        _photonView = PhotonView.Get(this);

        // On a remote car in multiplayer the component switches itself off, but the rest of this
        // method still runs for that car.
        if (GameManager.SingleMultiPref == GameProperties.MultiPlayer && !_photonView.IsMine)
        {
            enabled = false;
        }

        foreach (var gO in GameManager.InitialRootGameObjectsList)
        {
            if (gO != null)
            {
                if (gO.TryGetComponent(out GameManager gm))
                {
                    _gameManager = gm;
                    _rcc_CustomizerExample = gm.RCC_CustomizerExample;
                }
            }
        }

        //PlayerPrefs (0=i6 German 02, 1= V8 American Classic, 2=V12 Italian, 3=V12 British, 4=i4 German)
        engineSoundIndex = PlayerPrefs.GetInt(GamePrefs.EngineSoundsPref, 3);

        // Silences every sound first, so only the saved one plays.
        DisableAllEngineSounds();
        EngineSoundsList[engineSoundIndex].gameObject.SetActive(true);
        _rcc_CustomizerExample.engineSoundDropdown.value = engineSoundIndex;
    }

    private void OnDisable()
    {
        // Only the player's car clears the shared message text. A pending clear is cancelled first
        // so it cannot fire later.
        if (!GetComponent<RCC_CarControllerV3>().IsPlayerCar)
        {
            return;
        }

        CancelInvoke(nameof(ClearMessages));
        ClearMessages();
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.J))
        {
           Show_Change_EngineSounds();    
        }
    }

    public void Show_Change_EngineSounds()
    {
        //PlayerPrefs (0=i6 German 02, 1= V8 American Classic, 2=V12 Italian, 3=V12 British, 4=i4 German)
        // A choice still waiting for its delay is not saved yet, so it is kept.
        if (!IsInvoking(nameof(SetEngineSound))) engineSoundIndex = PlayerPrefs.GetInt(GamePrefs.EngineSoundsPref, 3);

        // The first press only shows the current name. A press while the name is still shown moves
        // on to the next sound.
        if (!showingEngineName)
        {
            showingEngineName = true;
            
            Get_NameOf_EngineSound();
            
            if (!_gameManager)
            {
                Get_GameManager();
            }
            
            _gameManager.GameMessagesTxt.text = this.engineName;
            CancelInvoke(nameof(ClearMessages));
            Invoke(nameof(ClearMessages), 6.0f);
            return;
        }

        // Wraps past the last entry: with 7 sounds, index 6 goes to 0.
        engineSoundIndex++;
        
        if (engineSoundIndex > EngineSoundsList.Count - 1)
        {
            engineSoundIndex = 0;
        }

        ClearMessages();
        // Presses within 0.2 s restart the delay, so only the last choice is applied and saved.
        // All sounds stay silent until then.
        CancelInvoke(nameof(SetEngineSound));
        DisableAllEngineSounds();
        Invoke(nameof(SetEngineSound), 0.2f);
    }

    private void SetEngineSound()
    {
        EngineSoundsList[engineSoundIndex].gameObject.SetActive(true);
        Get_NameOf_EngineSound();

        if (!_gameManager)
        {
            Get_GameManager();
        }
        _rcc_CustomizerExample.engineSoundDropdown.value = engineSoundIndex;
        PlayerPrefs.SetInt(GamePrefs.EngineSoundsPref, engineSoundIndex);
        _gameManager.GameMessagesTxt.text = this.engineName;

        // The next press within 6 s then moves on again instead of only showing the name.
        showingEngineName = true;
        CancelInvoke(nameof(ClearMessages));
        Invoke(nameof(ClearMessages), 6.0f); 
    }

    private void ClearMessages()
    {
        if (!_gameManager)
        {
            Get_GameManager();
        }
        
        _gameManager.GameMessagesTxt.text = string.Empty;
        // Resets the two-step input, so the next press shows the name again.
        showingEngineName = false;
    }


    public void DisableAllEngineSounds()
    {
        foreach (RealisticEngineSound engineSound in EngineSoundsList)
        {
            if (engineSound.gameObject.activeSelf)
            {
                engineSound.gameObject.SetActive(false);
            }
        }
    }

    private void Get_NameOf_EngineSound()
    {

        // Names follow the list order. An index with no case, such as 7, shows an empty message.
        switch (engineSoundIndex)
        {
            case 0:
                engineName = "i6 German 02";
                break;
            case 1:
                engineName = "V8 American Classic";
                break;
            case 2:
                engineName = "V12 Italian";
                break;
            case 3:
                engineName = "V12 British";
                break;
            case 4:
                engineName = "i4 German";
                break;
            case 5:
                engineName = "i6 German 01";
                break;
            case 6:
                engineName = "Rotary x8";
                break;
            default:
                engineName = "";
                break;
        }
        
        

    }

    private void Get_GameManager()
    {
        // Searches the current root objects instead of the initial list. As in OnEnable, the last
        // GameManager found wins.
        foreach (var gO in GameManager.RootGameObjectsList())
        {
            if (gO != null)
            {
                if (gO.TryGetComponent(out GameManager gm))
                {
                    _gameManager = gm;
                    _rcc_CustomizerExample = gm.RCC_CustomizerExample;
                }
            }
        }
    }
}
