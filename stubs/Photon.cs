// Stand-in for Photon PUN, not Photon: always offline; network views by id, and destroying over the network.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode = true, IsMasterClient = true;
        public static object CurrentRoom;
        internal static readonly Dictionary<int, PhotonView> views = new();

        public static PhotonView GetPhotonView(int viewID) => views.TryGetValue(viewID, out var view) ? view : null;
        public static void Destroy(GameObject targetGo) => Object.Destroy(targetGo);
    }

    public class PhotonView : MonoBehaviour
    {
        private static int lastID;
        public int ViewID;

        private void Awake() => PhotonNetwork.views[ViewID = ++lastID] = this;
        private void OnDestroy() => PhotonNetwork.views.Remove(ViewID);
    }
}
