/*
 * Component that only holds a public GameObject array, serialized by Unity; it has no behaviour of
 * its own.
 */
using UnityEngine;


public class SquareNodeList : MonoBehaviour
{
    public GameObject[] nodes;
}
