/*
 * Declares a networked behaviour with no fields or methods of its own.
 */
using Unity.Netcode;
using UnityEngine;

namespace LethalMinExtras
{
    public class Bombrock : NetworkBehaviour
    {
    }
}
