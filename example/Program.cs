// The start: does the Unity player's part. Reads commands from standard input (or the file named as
// the argument), one a line, echoes each and prints its result. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Registers the scene and prefab builders with Host before any command, then runs each input
    /// line until ReadLine returns null.
    /// </summary>
    public static void Main(string[] args)
    {
        Scenes.Register();
        // Only the first argument is used, as a command file's path; without one, lines come from
        // standard input.
        var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null) Run(line);
    }

    /// <summary>
    /// The invariant culture reads "1.5" alike under any locale; non-numbers throw FormatException,
    /// which Run prints as an error line.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// A name match anywhere in the scene wins over a tag match; with neither, the exception
    /// becomes Run's error line.
    /// </summary>
    static GameObject Find(string name) =>
        Host.SceneObjects().FirstOrDefault(g => g.name == name) ?? Host.SceneObjects().FirstOrDefault(g => g.tag == name) ?? throw new ArgumentException($"no object '{name}'");

    /// <summary>
    /// Disabled components on active objects still count, and the type is matched by short class
    /// name, so "Camera" finds UnityEngine.Camera.
    /// </summary>
    static Component Active(string type) =>
        Host.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == type) ?? throw new ArgumentException($"no active {type}");

    public static void Run(string line)
    {
        line = line.Trim();
        if (line == "" || line.StartsWith("#")) return;
        Console.WriteLine("> " + line);
        // A double-quoted run becomes one word without its quotes: `click "Start Game" 2` gives
        // click, Start Game and 2. A quote with no closing partner stays inside a \S+ word.
        var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
        var rest = words.Skip(1).ToList();
        // Rejoins the arguments with single spaces, leaving off the last skipLast: for `move Car
        // To Edit 0 1 5`, All(3) is "Car To Edit" and the last three words are the position.
        string All(int skipLast = 0) => string.Join(" ", rest.Take(rest.Count - skipLast));
        try
        {
            switch (words[0])
            {
                case "scene": Host.Load(All()); break;
                case "frames": Host.Frames(int.Parse(rest[0])); break;
                // Seconds become frames at 60 a second: `wait 1.5` runs 90 frames, and `wait
                // 0.005` gives 0.3, rounded to 0.
                case "wait": Host.Frames((int)Math.Round(Number(rest[0]) * 60)); break;
                // KeyCode names parse case-sensitively; the first goes to Host.Release alone and
                // the rest as an array, which may be empty.
                case "key": Host.Release(Enum.Parse<KeyCode>(rest[0]), rest.Skip(1).Select(Enum.Parse<KeyCode>).ToArray()); break;
                case "click":
                    // A trailing integer becomes Host.Click's second argument only after a
                    // caption: `click Next 2` passes ("Next", 2), while `click 2` passes ("2", 1).
                    bool numbered = rest.Count > 1 && int.TryParse(rest.Last(), out _);
                    Console.WriteLine(Host.Click(All(numbered ? 1 : 0), numbered ? int.Parse(rest.Last()) : 1) ? "clicked" : "no enabled button of that caption");
                    break;
                case "type": Host.Type(All()); break;
                case "call": Call(rest); break;
                // The last word is the option index and the words before it the object's name;
                // setting Dropdown.value runs its onValueChanged listeners when the value changes.
                case "select": Find(All(1)).GetComponent<Dropdown>().value = int.Parse(rest.Last()); break;
                case "pref":
                    // An integer is stored with SetInt; anything else, "0.5" included, is stored
                    // as the string of every word after the key: `pref Name A B` stores "A B".
                    if (int.TryParse(rest[1], out int number)) PlayerPrefs.SetInt(rest[0], number);
                    else PlayerPrefs.SetString(rest[0], string.Join(" ", rest.Skip(1)));
                    break;
                case "screen": Screen.SetResolution(int.Parse(rest[0]), int.Parse(rest[1]), false); break;
                case "print": Print(); break;
                case "show": Show(Find(All())); break;
                case "prefs": foreach (var pref in Host.Prefs.OrderBy(p => p.Key)) Console.WriteLine($"  {pref.Key} = {pref.Value}"); break;
                case "move": Find(All(3)).transform.position = Vector(rest.Skip(rest.Count - 3)); break;
                case "turn": Find(All(3)).transform.eulerAngles = Vector(rest.Skip(rest.Count - 3)); break;
                case "clickmask":
                    var mask = (AlphaButtonClickMask)Active(nameof(AlphaButtonClickMask));
                    Console.WriteLine(mask.IsRaycastLocationValid(new Vector2(Number(rest[0]), Number(rest[1])), null) ? "click counts" : "click passes through");
                    break;
                case "terrain":
                    var at = new Vector3(Number(rest[0]), 0, Number(rest[1]));
                    var mix = TerrainSurface.GetTextureMix(at);
                    Console.WriteLine(mix == null ? "no terrain" : $"mix {string.Join(", ", mix.Select(m => m.ToString("0.##", CultureInfo.InvariantCulture)))}; main texture {TerrainSurface.GetMainTexture(at)}");
                    break;
                case "online": PhotonServer.SetOthersOnline(int.Parse(rest[0])); break;
                case "room":
                    // By position: name, map number, player count, then optional max players,
                    // scene key and app version. `room Fun 3 2` adds "Fun" to the Lobby lobby with
                    // map "map 3", scene key SRP3M_scene3Game, this client's AppVersion,
                    // MaxPlayers 10 and guest1 and guest2 inside.
                    int map = int.Parse(rest[1]);
                    PhotonServer.AddRoom(rest[0], GameProperties.Lobby_Scene_Name, rest.ElementAtOrDefault(5) ?? PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion,
                        rest.Count > 3 ? int.Parse(rest[3]) : 10, new Hashtable { { "map", "map " + map } }, rest.ElementAtOrDefault(4) ?? $"SRP3M_scene{map}Game",
                        Enumerable.Range(1, int.Parse(rest[2])).Select(i => "guest" + i).ToArray());
                    break;
                case "roomclose": PhotonServer.CloseRoom(All()); break;
                case "roomgone": PhotonServer.RemoveRoom(All()); break;
                case "enter": PhotonServer.Enter(All()); break;
                case "leave": PhotonServer.Leave(All()); break;
                default: Console.WriteLine("unknown command"); break;
            }
        }
        catch (Exception e)
        {
            // The inner exception is shown so that a method run by Call through reflection reports
            // its own message, not TargetInvocationException's.
            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
    }

    static Vector3 Vector(IEnumerable<string> xyz)
    {
        var v = xyz.Select(Number).ToArray();
        return new Vector3(v[0], v[1], v[2]);
    }

    /// <summary>
    /// A public method of the first active component of the type, as a UI button or the web page calls it.
    /// </summary>
    static void Call(List<string> rest)
    {
        var target = Active(rest[0]);
        // Public instance or static methods match by exact name; an overloaded name throws
        // AmbiguousMatchException.
        var method = target.GetType().GetMethod(rest[1]) ?? throw new ArgumentException($"no public method {rest[1]}");
        // Every parameter is converted from the same third word with the invariant culture; a
        // method with no parameters never reads it.
        var args = method.GetParameters().Select(p => Convert.ChangeType(rest[2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        var result = method.Invoke(target, args);
        if (method.ReturnType != typeof(void)) Console.WriteLine(result);
    }

    /// <summary>
    /// The active scene, what OnGUI drew, every active text that isn't empty.
    /// </summary>
    static void Print()
    {
        Console.WriteLine("scene " + Host.ActiveSceneName);
        foreach (var line in Host.GuiLines) Console.WriteLine("  | " + line);
        foreach (var text in Host.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).OfType<TMP_Text>().Where(t => t.text != ""))
            Console.WriteLine($"  {text.name}: {text.text}");
        if (Object.FindObjectOfType<RCC_Camera>()) Console.WriteLine($"  RCC settings: {RCC_Settings.Instance.behaviorType}, {RCC_Settings.Instance.units}");
    }

    static void Show(GameObject go)
    {
        Console.WriteLine($"{go.name}: {(go.activeSelf ? "active" : "inactive")}, tag {go.tag}, position {go.transform.position}, rotation {go.transform.eulerAngles}");
        // Skip(1) leaves out the Transform (or RectTransform), which is always a GameObject's
        // first component.
        foreach (var c in go.GetComponents<Component>().Skip(1))
        {
            // Only Behaviours are marked; a Renderer or Collider with enabled false shows no
            // (disabled).
            string state = c is Behaviour b && !b.enabled ? " (disabled)" : "";
            string detail = c switch
            {
                CanvasGroup g => $"alpha {g.alpha}",
                Slider s => $"value {s.value:0.###}",
                Dropdown d => $"value {d.value}",
                Camera cam => $"{(cam.enabled ? "on" : "off")}, projection[0,0] {cam.projectionMatrix[0, 0]:0.###}, cull distances {cam.layerCullDistances.Count(x => x > 0)} layers, spherical {cam.layerCullSpherical}",
                TMP_Text t => $"\"{t.text}\"",
                RawImage r => $"texture {(r.texture ? r.texture.name : "none")}",
                RCC_CarControllerV3 car => $"canControl {car.canControl}",
                RCC_Camera rcc => $"player car {(rcc.PlayerCar ? rcc.PlayerCar.name : "none")}",
                PhotonView view => $"owner {view.OwnerActorNr}, mine {view.IsMine}",
                _ => "",
            };
            Console.WriteLine($"  {c.GetType().Name}{state} {detail}");
        }
    }
}
