/*
 * Rewrites a child text every frame with the local Photon player's nickname, so a rename shows at
 * once.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class PlayerNameLabel : MonoBehaviour
{
    private TMP_Text _label;

    private void Awake()
    {
        _label = GetComponentInChildren<TMP_Text>();
    }

    private void Update()
    {
        _label.text = PhotonNetwork.LocalPlayer.NickName;
    }
}
