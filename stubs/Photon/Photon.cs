// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime): one local client in an optional room of N
// players that a host sets. PhotonView.RPC calls the [PunRPC] method of that name on the view's object
// when the target includes this client, passing PhotonMessageInfo where the method takes one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; set; }
        public bool IsLocal => ActorNumber == 1;
        public Player(int actorNumber, string nickName) { ActorNumber = actorNumber; NickName = nickName; }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender;
    }

    public static class PhotonNetwork
    {
        private static Player[] players = new Player[0];
        public static bool InRoom => players.Length > 0;
        public static Player[] PlayerList => players;
        public static Player LocalPlayer => players.FirstOrDefault(p => p.IsLocal);
        /// <summary>Set by a host: whether this client is the room's master.</summary>
        public static bool IsMasterClient { get; set; } = true;
        public static bool OfflineMode { get; set; }

        /// <summary>Stand-in only: puts this client in a room of count players (0 leaves the room).</summary>
        public static void SetRoom(int count)
        {
            players = Enumerable.Range(1, count).Select(i => new Player(i, "Player" + i)).ToArray();
            if (count == 0) IsMasterClient = true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private int viewID;
        public int ViewID
        {
            get => viewID;
            set { viewID = value; views[value] = this; }
        }
        public bool IsMine { get; set; } = true;
        public static PhotonView Find(int viewID) => views.TryGetValue(viewID, out PhotonView v) && v ? v : null;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            bool includesThisClient = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer
                || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            if (!includesThisClient) return;
            var info = new PhotonMessageInfo { Sender = PhotonNetwork.LocalPlayer };
            foreach (MonoBehaviour c in GetComponents<MonoBehaviour>())
            {
                MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.IsDefined(typeof(PunRPC))
                        && x.GetParameters().Count(p => p.ParameterType != typeof(PhotonMessageInfo)) == parameters.Length);
                if (m == null) continue;
                object[] args = m.GetParameters().Select((p, i) => p.ParameterType == typeof(PhotonMessageInfo) ? info : parameters[i]).ToArray();
                m.Invoke(c, args);
                return;
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}
