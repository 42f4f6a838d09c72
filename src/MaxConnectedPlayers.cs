/*
 * A serializable record of connection count, elapsed time, player name and app version.
 */
using System;

[Serializable]
public class MaxConnectedPlayers
{
    public int maxConnectedPlayersToApp = 0;
    public float timeElapsed = 0f;
    public string playerName = null;
    public string photonAppVersion = null;
}
