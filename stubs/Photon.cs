// Stand-in for Photon PUN, the game's networking: the host sets these (offline, every player local).
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode = true;
        public static bool IsMasterClient = true;
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine = true;
    }
}
