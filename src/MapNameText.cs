/*
 * Labels this text with the map number taken from the active scene name, once every "Game" is
 * removed. The trailing two characters are tried first, then the last one. For example, "Game12"
 * gives "Map 12", "Game3" gives "Map 3", and "Game07" gives "Map 7". A name with no trailing digit
 * clears the text. Because of ExecuteAlways, this also runs in edit mode.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteAlways]
public class MapNameText : MonoBehaviour
{
    private void OnEnable()
    {        
        var mapText = GetComponent<TMP_Text>();
        
        var mapNameToUse = new StringBuilder(SceneManager.GetActiveScene().name)
            .Replace("Game", "")
            .ToString();
        
        if (mapNameToUse.Length >= 2 && int.TryParse(mapNameToUse.Substring(mapNameToUse.Length-2, 2), out int val2))
        {
            mapText.text = string.Format("Map {0}", val2);
        }
        else if (mapNameToUse.Length >= 1 && int.TryParse(mapNameToUse.Substring(mapNameToUse.Length-1, 1), out int val1))
        {
            mapText.text = string.Format("Map {0}", val1);
        }
        else
        {
            mapText.text = string.Empty;
            Debug.Log("Last char is not an integer.");
        }
        
    }
}
