/*
 * Destroys the disk one second after a collision, logging just before removal; each further
 * collision starts another timer.
 */
using System.Collections;
using UnityEngine;

public class DiskBehaviour : MonoBehaviour
{
    private void OnCollisionEnter(Collision other)
    {
        StartCoroutine(Destroy());
    }

    private IEnumerator Destroy()
    {
        yield return new WaitForSeconds(1f);
        Debug.Log("Disk destroyed");
        Destroy(gameObject);
    }
}
