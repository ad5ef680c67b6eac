// Stand-in for Photon PUN 2 (Photon.Pun, Photon.Realtime). All players live in one process here,
// so an RPC runs at once on the view's own object, sent by the local player.
using System;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber;
        public bool IsMasterClient;
    }
}

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All, Others, MasterClient }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public PhotonMessageInfo(Player sender) => Sender = sender;
    }

    public static class PhotonNetwork
    {
        public static Player LocalPlayer = new Player { ActorNumber = 1, IsMasterClient = true };
        public static bool IsMasterClient => LocalPlayer.IsMasterClient;
        public static double Time;
    }

    public class PhotonView : MonoBehaviour
    {
        public Player Owner = PhotonNetwork.LocalPlayer;

        /// <summary>
        /// Runs at once on each component with that method name, whether or not it has [PunRPC],
        /// and ignores the target, so Others still runs locally, unlike PUN. The sender is always
        /// the local player.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) => Run(methodName, parameters);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) => Run(methodName, parameters);

        private void Run(string methodName, object[] parameters)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null) continue;
                object[] args = method.GetParameters().Length > parameters.Length
                    ? parameters.Append(new PhotonMessageInfo(PhotonNetwork.LocalPlayer)).ToArray()
                    : parameters;
                method.Invoke(behaviour, args);
            }
        }
    }
}
