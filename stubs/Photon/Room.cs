// Stand-in for Photon PUN: rooms, room options, lobbies and players of the local stand-in server.
using ExitGames.Client.Photon;

public class TypedLobby
{
    public string Name;
    public TypedLobby(string name) { Name = name; }
    public override string ToString() { return "lobby '" + Name + "'"; }
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class RoomInfo
{
    protected Hashtable m_properties = new Hashtable();
    public string name { get; protected set; }
    /// <summary>
    /// Zero for any room but the joined one; PUN reports the count the server gives.
    /// </summary>
    public int playerCount { get { return PhotonNetwork.room == this ? PhotonNetwork.playerList.Length : 0; } }
    public int maxPlayers { get; set; }
    public bool visible { get; set; }
    public bool open { get; set; }
    public Hashtable customProperties { get { return m_properties; } }
    public override string ToString() { return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", name, visible ? "visible" : "hidden", open ? "open" : "closed", playerCount, maxPlayers); }
}

public class Room : RoomInfo
{
    internal Room(string roomName, RoomOptions options)
    {
        name = roomName;
        options = options ?? new RoomOptions();
        maxPlayers = options.MaxPlayers;
        visible = options.IsVisible;
        open = options.IsOpen;
        Merge(m_properties, options.CustomRoomProperties);
    }

    internal static void Merge(Hashtable into, Hashtable props)
    {
        if (props == null) return;
        foreach (var entry in props)
        {
            if (entry.Value == null) into.Remove(entry.Key);
            else into[entry.Key] = entry.Value;
        }
    }

    // The local client is the whole room: the properties are kept at once and the change is reported back to it, on
    // the next service call, or at once in offline mode, where no server answers.
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        if (expectedValues != null)
            foreach (var entry in expectedValues)
                if (!Equals(m_properties[entry.Key], entry.Value)) return;
        Merge(m_properties, propertiesToSet);
        Hashtable changed = new Hashtable(propertiesToSet);
        if (PhotonNetwork.offlineMode) PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
        else PhotonNetwork.Dispatch(() => PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed));
    }
}

public class PhotonPlayer
{
    public readonly bool isLocal;
    public int ID { get; internal set; }
    public string name { get; set; }

    internal PhotonPlayer(bool local, int id, string playerName) { isLocal = local; ID = id; name = playerName; }

    public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }

    /// <summary>
    /// Only the local player can be found, unlike PUN, which searches every player in the room.
    /// </summary>
    public static PhotonPlayer Find(int id)
    {
        PhotonPlayer local = PhotonNetwork.player;
        return local != null && local.ID == id ? local : null;
    }

    public override string ToString() { return string.Format("#{0:00} '{1}'", ID, name); }

    public string ToStringFull() { return ToString() + (isMasterClient ? "(master)" : "") + (isLocal ? "(local)" : ""); }
}
