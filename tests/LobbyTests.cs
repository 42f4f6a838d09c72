/*
 * Drives the multiplayer lobby through the runner with a simulated online service. The online,
 * room, roomclose and roomgone commands set the user count and the room list before or after the
 * Lobby scene loads, and print returns the visible UI text. The tests cover connecting and naming
 * the player, filtering the room list, creating and joining scenes, the full-server rule, the app
 * version from a served document, the static lobby events, and what happens in a created scene:
 * player listing, returning, visibility, lost connection and duplicate cars.
 */
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class LobbyTests : GameTest
{
    /// <summary>
    /// Loads the Lobby and gives it three frames to connect and join the lobby, then runs any extra
    /// commands in the same batch and returns the whole log.
    /// </summary>
    string Lobby(params string[] more) => Run(new[] { "scene Lobby", "frames 3" }.Concat(more).ToArray());

    /// <summary>
    /// Counts spawned car clones owned by this client. A car must have a PhotonView, a name ending
    /// in "(Clone)" and IsMine set, which together pick out cars this player instantiated.
    /// </summary>
    static int LocalCars() => Host.SceneObjects().Count(g => g.TryGetComponent(out PhotonView view) && g.name.EndsWith("(Clone)") && view.IsMine);

    [Fact]
    public void TheLobbyConnectsJoinsTheGameLobbyAndNamesThePlayer()
    {
        // With 299 users online the server is not full. The connecting status shows right after
        // load, and three more frames reach JoinedLobby.
        var shown = Run("online 299", "scene Lobby", "print");
        Assert.Contains("ConnectingToMasterServer", shown);
        Assert.Contains("'AppSettings.AppVersion' set to Default", shown);
        shown = Run("frames 3", "print");
        Assert.Contains("JoinedLobby", shown);
        // With no saved name, the player is named "player" followed by four digits.
        Assert.Matches(@"Player name: \| \{player \d{4}\}", shown);
        Assert.DoesNotContain("Server is full", shown);
        Assert.Contains("Single_Multi_Pref = MultiPlayer", Run("prefs"));
        Assert.Equal("1.0", PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion);
    }

    [Fact]
    public void ASavedNameIsKeptAndWithNoDocumentThreeHundredPlayersFillTheServer()
    {
        // At 300 users the default limit is reached, so "Server is full" shows and the name field
        // is disabled, though it still holds the saved name.
        var shown = Run("pref localPlayerNamePref ace", "online 300", "scene Lobby", "frames 3", "print");
        Assert.Contains("{ace} (disabled)", shown);
        Assert.Contains("Server is full", shown);
    }

    [Fact]
    public void TheListKeepsOpenVisibleRoomsOfThisGameAndVersion()
    {
        // Only the 1234 room stays listed: the other game's room, the six-digit name and the room
        // at version 9.9 are all filtered out. The arguments 2 3 show up as "map 2" and 3/10.
        var shown = Run("online 5", "room \"srp3m scene 1234\" 2 3", "room \"other game room\" 1 1", "room \"srp3m scene 123456\" 1 1",
            "room \"srp3m scene 5555\" 3 1 10 SRP3M_scene3Game 9.9", "scene Lobby", "frames 3", "print");
        Assert.Contains("6 users are online. | 1 scenes available:", shown);
        Assert.Contains("srp3m scene 1234  ( map 2 )     3/10 | [Join]", shown);

        // A room added after load appears on the next list update. Closing one room and removing
        // the other empties the list, so closed rooms are dropped as well as removed ones.
        Assert.Contains("2 scenes available:", Run("room \"srp3m scene 7777\" 4 1", "frames 1", "print"));
        shown = Run("roomclose srp3m scene 1234", "roomgone srp3m scene 7777", "frames 2", "print");
        Assert.Contains("0 scenes available:", shown);
    }

    [Fact]
    public void CreatingASceneMakesTheRoomAndLoadsTheChosenMap()
    {
        // Create disables its own button and shows loading text, which later changes to a progress
        // form.
        var shown = Run("pref sceneNamePref \"SRP3M Scene 4321\"", "pref Selected_Map_Pref 2", "scene Lobby", "frames 3", "click Create Scene", "frames 1", "print");
        Assert.Contains("[Creating Scene...] (disabled)", shown);
        Assert.Contains("Loading Text: Loading ...", shown);
        Assert.Contains("Loading Text: Loading: ", Run("frames 5", "print"));
        Run("wait 1");
        Assert.Equal("SRP3M_scene3Game", Host.ActiveSceneName);
        var room = PhotonNetwork.CurrentRoom;
        // Map index 2 loads SRP3M_scene3Game and is stored as "map 3". The saved name "SRP3M Scene
        // 4321" comes back lowercased, with room for 10 players.
        Assert.Equal(("srp3m scene 4321", 10, "map 3"), (room.Name, room.MaxPlayers, room.CustomProperties["map"]));
    }

    [Fact]
    public void ATakenSceneNameShowsTheErrorForSixSecondsAndDrawsANewName()
    {
        // The saved name matches an existing room, so creation fails and the button is enabled
        // again. A new four-digit name other than 4321 is saved, and the message stays up at 5.5 s
        // but is gone by 6.5 s.
        var shown = Run("pref sceneNamePref \"srp3m scene 4321\"", "room \"srp3m scene 4321\" 1 1", "scene Lobby", "frames 3", "click Create Scene", "frames 3", "print");
        Assert.Contains("Message Text: A game with the specified id already exist.", shown);
        Assert.Contains("[Create Scene]\n", shown.Replace("\r", ""));
        Assert.Matches(@"sceneNamePref = srp3m scene (?!4321)\d{4}", Run("prefs"));
        Assert.Contains("Message Text", Run("wait 5.5", "print"));
        Assert.DoesNotContain("Message Text", Run("wait 1", "print"));
    }

    [Fact]
    public void JoiningASceneLoadsTheRoomsMap()
    {
        // Joining the 1234 room, made with arguments 2 3, loads SRP3M_scene2Game and lists four
        // players: the room's three plus this client.
        Lobby("room \"srp3m scene 1234\" 2 3", "frames 1", "click Join", "frames 2");
        Assert.Contains("Loading Text: Loading", Run("print"));
        Run("wait 1");
        Assert.Equal("SRP3M_scene2Game", Host.ActiveSceneName);
        Assert.Equal(4, PhotonNetwork.PlayerList.Length);
    }

    [Fact]
    public void JoiningAMissingRoomShowsTheFailure()
    {
        Lobby();
        // Joins directly through the API a name no room has, so the failure message is shown;
        // seven frames allow the failure to arrive.
        PhotonNetwork.JoinRoom("srp3m scene 0000");
        Assert.Contains("Message Text: Joining scene failed: Game does not exist", Run("frames 7", "print"));
    }

    [Fact]
    public void ThePlayerNameIsFilteredCutAndSavedAndTheSceneNameRegenerated()
    {
        // The typed name is cut to 14 characters. The display masks the blocked word as ****,
        // while the saved pref keeps the unmasked cut text.
        Lobby("type racer damn cool guy", "frames 1");
        Assert.Contains("{racer **** coo}", Run("print"));
        Assert.Contains("localPlayerNamePref = racer damn coo", Run("prefs"));
        var before = Run("prefs");
        // regenerate draws a new four-digit scene name; comparing all prefs before and after shows
        // the change.
        Run("click regenerate", "frames 1");
        var after = Run("prefs");
        Assert.NotEqual(before, after);
        Assert.Matches(@"sceneNamePref = srp3m scene \d{4}", after);
    }

    [Fact]
    public void AFullServerDisablesTheButtonsUnlessThePageIsThePublishers()
    {
        // The served document lowers the user limit to 3 and keeps version 1.0, so with 5 users
        // online the lobby is full and both buttons are disabled.
        ServeDocument("{\"maxConnectedPlayersToApp\": 3, \"photonAppVersion\": \"1.0\"}");
        Run("online 5", "room \"srp3m scene 1234\" 2 3");
        var shown = Lobby("call NetworkMenu Check_If_Seldelia_Games_Com", "frames 1", "print");
        Assert.Contains("Server is full", shown);
        Assert.Contains("[Create Scene] (disabled)", shown);
        Assert.Contains("[Join] (disabled)", shown);

        // With PARENT_LOCATION set to a page address, the same check now lifts the full state and
        // enables both buttons again.
        setenv("PARENT_LOCATION", "https://games.example/cars/play", 1);
        shown = Run("call NetworkMenu Check_If_Seldelia_Games_Com", "frames 1", "print");
        Assert.DoesNotContain("Server is full", shown);
        Assert.DoesNotContain("(disabled)", shown);
    }

    [Fact]
    public void TheDocumentSetsTheAppVersion()
    {
        // The document's photonAppVersion replaces the 1.0 default when the lobby loads.
        ServeDocument("{\"maxConnectedPlayersToApp\": 300, \"photonAppVersion\": \"2.1\"}");
        Lobby();
        Assert.Equal("2.1", PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion);
    }

    [Fact]
    public void DisconnectingLeavesTheServer()
    {
        Assert.Contains("Disconnected", Lobby("call NetworkMenu DisconnectFromServer", "frames 1", "print"));
    }

    [Fact]
    public void TheLobbyManagerSetsTheFrameRateAndRaisesTheLobbyEvents()
    {
        // The events are static, so the handlers are removed after the run to keep them out of
        // later tests. The counts show one enter event for the lobby load and one leave event for
        // the switch to CarShowroom, and the frame rate is set to 60.
        int entered = 0, left = 0;
        Action enter = () => entered++, leave = () => left++;
        GameEventManager.OnEnterLobbyScene += enter;
        GameEventManager.OnLeavingLobbyScene += leave;
        Lobby();
        Run("scene CarShowroom");
        GameEventManager.OnEnterLobbyScene -= enter;
        GameEventManager.OnLeavingLobbyScene -= leave;
        Assert.Equal((1, 1, 60), (entered, left, Application.targetFrameRate));
    }

    [Fact]
    public void InASceneThePlayersAreListedAndReturningGoesBackToTheLobby()
    {
        // Creating a scene makes this client actor 1 with its own car. The multiplayer return
        // button replaces the single-player one, and no editing car exists.
        Lobby("click Create Scene", "wait 1");
        Assert.True(Find("ReturnToLobby").activeSelf);
        Assert.False(Find("BackToCarSelect").activeSelf);
        Assert.False(Find("Car To Edit"));
        var car = MCM_SpawnPlayerCar.PlayerCar.GetComponent<PhotonView>();
        Assert.Equal((true, 1), (car.IsMine, car.OwnerActorNr));

        // enter and leave simulate another player: the name is listed lowercased, and it drops out
        // after leave. The slow-motion button stays off in a room.
        var shown = Run("enter BOB", "frames 1", "print");
        Assert.Matches(@"srp3m scene \d{4}\s+\|\s+2 players in scene.\s+\|\s+You: player \d{4}\s+\|\s+ bob", shown);
        Assert.DoesNotContain(" bob", Run("leave BOB", "frames 1", "print"));
        Assert.False(Find("SlowMotionButton").activeSelf);

        // Leaving the room, where this client was the last player, removes it from the list.
        Run("call MCM_SpawnPlayerCar ReturnToLobby", "wait 1");
        Assert.Equal("Lobby", Host.ActiveSceneName);
        Assert.Contains("0 scenes available:", Run("print"));
    }

    [Fact]
    public void AHiddenRoomLeavesTheLobbyList()
    {
        // bob stays in the room, yet once it is made invisible it is not listed, so the list
        // follows IsVisible.
        Lobby("click Create Scene", "wait 1", "enter bob", "call MCM_SpawnPlayerCar CurrentRoom_IsVisible_False", "call MCM_SpawnPlayerCar ReturnToLobby", "wait 1");
        Assert.Contains("0 scenes available:", Run("print"));
    }

    [Fact]
    public void ALostConnectionGoesBackToTheLobby()
    {
        Lobby("click Create Scene", "wait 1");
        // Dropping the connection inside a scene must bring the Lobby back within three frames.
        PhotonNetwork.Disconnect();
        Run("frames 3");
        Assert.Equal("Lobby", Host.ActiveSceneName);
    }

    [Fact]
    public void DuplicateCarsOfTheLocalPlayerAreDestroyed()
    {
        Lobby("click Create Scene", "wait 1");
        // There is one car after spawning and still one after 4 s. A second local car made by hand
        // is removed within 2.1 s, and PlayerCar still points at a live car.
        Assert.Equal(1, LocalCars());
        Run("wait 4");
        Assert.Equal(1, LocalCars());
        PhotonNetwork.Instantiate(GameProperties.PlayerCars[0], Vector3.zero, Quaternion.identity, 0);
        Run("wait 2.1");
        Assert.Equal(1, LocalCars());
        Assert.True(MCM_SpawnPlayerCar.PlayerCar);
    }

    [Fact]
    public void AnotherPlayersEditingCarIsOnlyHidden()
    {
        // In the joined room the editing car is deactivated, not destroyed, so Find still returns
        // it.
        Lobby("room \"srp3m scene 1234\" 2 3", "frames 1", "click Join", "wait 1");
        Assert.False(Find("Car To Edit").activeSelf);
    }
}
