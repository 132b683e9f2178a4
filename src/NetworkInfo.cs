/*
 * Holds the client list container and the prefab used for its entries.
 */
using UnityEngine;

public class NetworkInfo : MonoBehaviour
{
	public GameObject ClientList;
	public GameObject ClientPrefab;
}
