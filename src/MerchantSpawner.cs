/*
 * Keeps at most one merchant alive. Once the tutorial is completed and no merchant exists, it
 * waits spawnInterval seconds, then creates one at its own x and links it back to itself.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;

public class MerchantSpawner : MonoBehaviour
{
    public GameObject merchantPrefab;
    [FormerlySerializedAs("inactiveTime")]
    public float spawnInterval;

    GameObject _merchant;

    void Start()
    {
        StartCoroutine(SpawnMerchant());
    }

    IEnumerator SpawnMerchant()
    {
        while (true)
        {
            if(Controllers.tutorialController.IsCompleted() && _merchant == null)
            {
                yield return new WaitForSeconds(spawnInterval);
                _merchant = Instantiate(merchantPrefab);
				// Sharing the spawner's parent places the merchant beside the spawner in the
				// hierarchy, not under it.
				_merchant.transform.parent = transform.parent;
				_merchant.transform.position = new Vector3(transform.position.x, 0.875f, merchantPrefab.transform.position.z);
                _merchant.GetComponent<Merchant>().spawner = transform;
            }
            yield return null;
        }
    }
}
