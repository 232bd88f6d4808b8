/*
 * Keeps a table of twenty token slots, each mapping a token id to a scene view id and a player
 * view id, where -1 in both marks a free slot. The master client decides every change, or the
 * local game does when offline. AllocateToken and ReleaseToken forward to RPC_AllocateToken and
 * RPC_ReleaseToken, which pick or validate a slot and then broadcast RPC_AssignToken or
 * RPC_DeAllocateToken so each client updates its own table. Awake registers the single instance,
 * and in Start the master fills the table with blank slots.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

public class NetTokenManager : Photon.PhotonGenericDeterministicUpdateObject
{
    /// <summary>
    /// Size of the token table, so valid token ids run from 0 to 19.
    /// </summary>
    public const int _MaxNumTokens = 20;

    /// <summary>
    /// Singleton reference exposed through Instance.
    /// </summary>
    private static NetTokenManager m_instance = null;
    /// <summary>
    /// NetView on this object that sends every token RPC; Start looks it up if it was not already
    /// set.
    /// </summary>
    private NetView m_globalRoomGameView;

    /// <summary>
    /// Count of handed-out tokens. GetFreeTokenId raises it on the master, ClearAllTokensOwnedBy
    /// lowers it once per cleared slot, and Start resets it to zero on the master.
    /// </summary>
    private int m_allocatedTokens;

    #region TypeConverterHack


    /// <summary>
    /// One slot of the table, free when SceneID and PlayerID are both -1. The attribute lets the
    /// type be converted to and from a string through NetTokenMappingConverter.
    /// </summary>
    [TypeConverter(typeof(NetTokenMappingConverter))]
    public class NetTokenMapping
    {
        private int m_tokenId;

        private int m_sceneId;
        private int m_playerId;

        /// <summary>
        /// Arguments come in token, scene, player order, the same order the converter's string
        /// uses.
        /// </summary>
        public NetTokenMapping(int tokenId, int sceneViewId, int playerViewId)
        {
            TokenID = tokenId;
            PlayerID = playerViewId;
            SceneID = sceneViewId;
        }

        /// <summary>
        /// The parameterless form gives a slot with every id set to -1.
        /// </summary>
        public NetTokenMapping()
            :this(-1, -1, -1)
        {
        }

        public int TokenID
        {
            get { return m_tokenId; }
            set { m_tokenId = value; }
        }

        public int SceneID
        {
            get { return m_sceneId; }
            set { m_sceneId = value; }
        }

        public int PlayerID
        {
            get { return m_playerId; }
            set { m_playerId = value; }
        }
    }

    /// <summary>
    /// Round-trips a mapping as "token,scene,player". For example, "3,12,7" parses to TokenID 3,
    /// SceneID 12 and PlayerID 7, and converts back to the same text.
    /// </summary>
    public class NetTokenMappingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Needs at least three comma-separated integers; fewer elements make the indexing
                // throw, and non-numeric text makes int.Parse throw.
                var elems = ((string)value).Split(',');
                return new NetTokenMapping(int.Parse(elems[0]), int.Parse(elems[1]), int.Parse(elems[2]));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Casts value without a check, so it must be a NetTokenMapping.
                return ((NetTokenMapping)value).TokenID + "," + ((NetTokenMapping)value).SceneID + "," + ((NetTokenMapping)value).PlayerID;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    #endregion

    /// <summary>
    /// Indexed by token id. Only the master fills it in Start; on other clients the slots stay null
    /// until RPC_AssignToken creates them.
    /// </summary>
    private NetTokenMapping[] m_netTokenIDMapping = new NetTokenMapping[_MaxNumTokens];

    /// <summary>
    /// Of the three update flags only DoUpdate returns true, which pairs with the DUOUpdate
    /// override below.
    /// </summary>
    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    } 

    public override bool DoUpdate
    {
        get { return true; }
    }

    public int NumAllocatedTokens
    {
        get { return m_allocatedTokens; }
        set { m_allocatedTokens = value; }
    }

    public static NetTokenManager Instance
    {
        get { return m_instance; }
    }

    protected override void Awake()
    {
        base.Awake();

        // A second manager throws here, leaving the first one registered as Instance.
        if (m_instance != null)
        {
            throw new Exception("You cannot have multiple managers");
        }

        m_instance = this;
    }

    protected override void Start()
    {
        base.Start();

        // Looks up the NetView only if none was assigned. A missing view is not reported here;
        // each method that sends an RPC logs it when called.
        if (m_globalRoomGameView==null)
        {
            m_globalRoomGameView = GetComponent<NetView>();

            if (m_globalRoomGameView != null)
            {
                Debug.Log("NetTokenManager: Activate: Set ViewID " + m_globalRoomGameView.netViewID);
            }

        }
        // Setup base allocations
        if(NetManager.isMasterClient)
        {
            // Only the master builds the authoritative table: twenty blank slots whose TokenID
            // equals their index, then the count is reset.
            for (int i = 0; i < _MaxNumTokens; i++)
            {
                NetTokenMapping blank = new NetTokenMapping();
                blank.TokenID = i;
                blank.PlayerID = -1;
                blank.SceneID = -1;

                m_netTokenIDMapping[i] = blank;
            }
            m_allocatedTokens = 0;
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        {
            if (NetManager.isMasterClient)
            {
            }
        }
    }

    /// <summary>
    /// Linear scan that returns the index of the first slot with both ids at -1, or -1 when all
    /// twenty are in use. It only counts the token; the slot stays free until RPC_AssignToken
    /// arrives and fills it. sceneId is used only in the log line.
    /// </summary>
    private int GetFreeTokenId(int sceneId)
    {
        for (int pos = 0; pos < _MaxNumTokens; pos++)
        {
            NetTokenMapping mappedId = m_netTokenIDMapping[pos];
            if (mappedId.SceneID == -1 && mappedId.PlayerID == -1)
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "GetFreeTokenId : m_netView.netViewID = {0}, m_netView.isMine = {1}, freeToken = {2} , sceneId = {3}",
                    m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), mappedId, sceneId);
                m_allocatedTokens++;
                return pos;
            }
        }

        Debug.LogError("GetFreeTokenId: No Free Token Id's =" + NumAllocatedTokens);
        return -1;
    }

    /// <summary>
    /// Fills a free slot with the scene and player ids. It logs an error and returns false if the
    /// id is outside 0 to 19, which includes the -1 that GetFreeTokenId returns when the table is
    /// full, or if the slot is already taken.
    /// </summary>
    private bool AllocateTokenId(int tokenId, int sceneId, int playerId)
    {
        if (tokenId >= 0 && tokenId < _MaxNumTokens)
        {
            NetTokenMapping tokenData = m_netTokenIDMapping[tokenId];
            // Non-master clients get no blank slots from Start, so each slot is created on its
            // first assignment.
            if (tokenData == null)
            {
                tokenData = new NetTokenMapping(tokenId, -1, -1);
                m_netTokenIDMapping[tokenId] = tokenData;
            }
            if (m_netTokenIDMapping[tokenId].PlayerID == -1 && m_netTokenIDMapping[tokenId].SceneID == -1)
            {
                tokenData.PlayerID = playerId;
                tokenData.SceneID = sceneId;
                return true;
            }
            else
            {
                Debug.LogError("AllocateTokenId: Token is not Inactive - Token Id =" + tokenId);
            }
        }
        else
        {
            Debug.LogError("AllocateTokenId: Invalid Token Id =" + tokenId);
        }

        return false;
    }

    /// <summary>
    /// True only if the slot holds exactly this scene and player pair, so a release must name the
    /// same ids that were used at allocation.
    /// </summary>
    private bool ValidateTokenId(int tokenId, int sceneViewId, int playerViewId)
    {
        if (tokenId >= 0 && tokenId < _MaxNumTokens)
        {

            if (m_netTokenIDMapping[tokenId].PlayerID == playerViewId && m_netTokenIDMapping[tokenId].SceneID == sceneViewId)
            {
                return true;
            }
            else
            {
                Debug.LogError("ValidateTokenId: Not owner or Correct scene ID being released =" + tokenId);
                return false;

            }
        }
        else
        {
            Debug.LogError("ValidateTokenId: Invalid Token Id =" + tokenId);
            return false;
        }
    }

    /// <summary>
    /// Sets a slot back to -1 and -1 when this client is offline or the master and the ids match.
    /// On other clients, and for out-of-range ids, it reaches the final error log and returns
    /// false.
    /// </summary>
    private bool ReleaseTokenId(int tokenId, int sceneViewId, int playerViewId)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            if (tokenId >= 0 && tokenId < _MaxNumTokens)
            {

                if (m_netTokenIDMapping[tokenId].PlayerID == playerViewId && m_netTokenIDMapping[tokenId].SceneID == sceneViewId)
                {
                    m_netTokenIDMapping[tokenId].PlayerID = -1;
                    m_netTokenIDMapping[tokenId].SceneID = -1;
                    return true;
                }
                else
                {
                    Debug.LogError("ReleaseTokenId: Not owner or Correct scene ID being released =" + tokenId);
                    return false;

                }
            }
        }

        Debug.LogError("ReleaseTokenId: Invalid Token Id =" + tokenId);
        return false;
    }

    private bool IsTokenFree(int tokenId)
    {
        return false;
    }

    private bool DoesPlayerOwnToken(int tokenId, int playerId)
    {
        return false;
    }

    private bool DoWeHaveTokenResponse(int tokenId)
    {
        return false;
    }

    /// <summary>
    /// For each slot held by netPlayerId, sends a release using the slot's own ids so that
    /// validation on the master passes. The slot is cleared later in RPC_DeAllocateToken, not in
    /// this loop. Non-master online clients do nothing here.
    /// </summary>
    public void ClearAllTokensOwnedBy(int netPlayerId)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            for (int tokenId = 0; tokenId < _MaxNumTokens; tokenId++)
            {
                if (m_netTokenIDMapping[tokenId].PlayerID == netPlayerId)
                {
                    ReleaseToken(tokenId, m_netTokenIDMapping[tokenId].SceneID, m_netTokenIDMapping[tokenId].PlayerID);
                    // The count drops once per matched slot here, while a single ReleaseToken call
                    // leaves it unchanged.
                    m_allocatedTokens--;
                }
            }
        }
    }

    /// <summary>
    /// Entry point for any client: the master or an offline game allocates directly, and other
    /// clients ask the master by RPC. The caller gets no token id back; the result arrives through
    /// the broadcast RPC_AssignToken.
    /// </summary>
    public void AllocateToken(int sceneViewId, int playerViewId)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            RPC_AllocateToken(sceneViewId, playerViewId);
        }
        else
        {
            if (m_globalRoomGameView != null)
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "RPC_AllocateToken : m_netView.netViewID = {0}, m_netView.isMine = {1}, sceneId = {2}, playerViewId = {3}",
                    m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), sceneViewId, playerViewId);
                m_globalRoomGameView.RPC("RPC_AllocateToken", NetTargets.MasterClient, sceneViewId, playerViewId);
            }
            else
            {
                Debug.LogErrorFormat(this, "RPC_AllocateToken : NetView component missing from {0}", gameObject.name);
            }
        }
    }

    /// <summary>
    /// Runs on the master. It picks a free slot and sends RPC_AssignToken to NetTargets.All, which
    /// is how the master's own table, as well as every other client's, records the mapping.
    /// </summary>
    [PunRPC]
    public void RPC_AllocateToken(int sceneViewId, int playerViewId)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            var freeToken = GetFreeTokenId(sceneViewId);

            if (m_globalRoomGameView != null)
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "RPC_AllocateToken : m_netView.netViewID = {0}, m_netView.isMine = {1}, playerViewId = {2}, sceneId = {3}",
                    m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), playerViewId, sceneViewId);
                m_globalRoomGameView.RPC("RPC_AssignToken", NetTargets.All, freeToken, sceneViewId, playerViewId);
            }
            else
            {
                Debug.LogErrorFormat(this, "RPC_AssignToken : NetView component missing from {0}", gameObject.name);
            }
        }
    }

    /// <summary>
    /// Received by every client. tokenId can be -1 when the table was full, and AllocateTokenId
    /// rejects that value with an error.
    /// </summary>
    [PunRPC]
    public void RPC_AssignToken(int tokenId, int sceneViewId, int playerViewId)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "RPC_AssignToken : m_netView.netViewID = {0}, m_netView.isMine = {1}, tokenId = {2}, sceneId = {3}, playerViewId = {4}",
                m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), tokenId, sceneViewId, playerViewId);
        AllocateTokenId(tokenId, sceneViewId, playerViewId);
    }

    /// <summary>
    /// Mirrors AllocateToken: the master or an offline game releases directly, and other clients
    /// forward the request to the master.
    /// </summary>
    public void ReleaseToken(int tokenId, int sceneViewId, int playerViewId)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            RPC_ReleaseToken(tokenId, sceneViewId, playerViewId);
        }
        else
        {
            if (m_globalRoomGameView != null)
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "ReleaseToken : m_netView.netViewID = {0}, m_netView.isMine = {1}, tokenId = {2}, sceneId = {3}, playerId = {4}",
                    m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), tokenId, sceneViewId, playerViewId);
                m_globalRoomGameView.RPC("RPC_ReleaseToken", NetTargets.MasterClient, tokenId, sceneViewId, playerViewId);
            }
            else
            {
                Debug.LogErrorFormat(this, "RPC_ReleaseToken : NetView component missing from {0}", gameObject.name);
            }
        }
    }

    /// <summary>
    /// Master-side check before broadcasting RPC_DeAllocateToken. A mismatched or out-of-range id
    /// is logged and nothing is sent.
    /// </summary>
    [PunRPC]
    public void RPC_ReleaseToken(int tokenId, int sceneId, int playerId)
    {
        // only process this if we are offline or we are the master client.
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            // Validate the data - that the player does indeed have that token id
            // and they are releasing it for the correct scene
            bool validate = ValidateTokenId(tokenId, sceneId, playerId);

            if (validate)
            {
                if (m_globalRoomGameView != null)
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "RPC_AllocateToken : m_netView.netViewID = {0}, m_netView.isMine = {1}, playerViewId = {2}, sceneId = {3}", 
                        m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), playerId, sceneId);
                    m_globalRoomGameView.RPC("RPC_DeAllocateToken", NetTargets.All, tokenId, sceneId, playerId);
                }
                else
                {
                    Debug.LogErrorFormat(this, "RPC_ReleaseToken : NetView component missing from {0}", gameObject.name);
                }
            }
            else
            {
                Debug.LogErrorFormat(this, "RPC_ReleaseToken : We are not Current Owener of token {0}", tokenId);
            }
        }
    }

    /// <summary>
    /// Applied on every client with the validated ids; ReleaseTokenId does the clearing.
    /// </summary>
    [PunRPC]
    public void RPC_DeAllocateToken(int tokenId, int sceneViewId, int playerViewId)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.Tokens, "RPC_DeAllocateToken : m_netView.netViewID = {0}, m_netView.isMine = {1}, tokenId = {2}, sceneId = {3}, playerViewId = {4}",
                m_globalRoomGameView.netViewID, m_globalRoomGameView.isMine.ToString(), tokenId, sceneViewId, playerViewId);

        ReleaseTokenId(tokenId, sceneViewId, playerViewId);
    }
}
