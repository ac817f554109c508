/*
 * Made by Splash on start-up. Nothing in the game calls it.
 */
using UnityEngine;

public class ExternalAppOverrides : MonoBehaviour
{
}
