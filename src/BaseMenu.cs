/*
 * Empty MonoBehaviour that adds no members of its own.
 */
using UnityEngine;

namespace Balancity
{
    public class BaseMenu : MonoBehaviour {

    }
}
