using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chakram thrown by ChakramChainAbility. It flies along the sent direction until the server names
/// the players it hits, then chains through them in that order and is destroyed, which frees the
/// ability for the next throw. If no hit list comes, it is destroyed after lifeTime.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class AbilityChakramProjectile : MonoBehaviour
{
    public float speed = 60f;
    public float lifeTime = 12f;

    [SerializeField] PlayerController owner;
    Rigidbody rb;
    bool chaining = false;

    public void Initialize(PlayerController ownerObj, Vector3 direction)
    {
        owner = ownerObj;
        rb = GetComponent<Rigidbody>();
        rb.linearVelocity = direction.normalized * speed;
        StartCoroutine(AutoDestroyCoroutine(lifeTime));
    }

    /// <summary>
    /// Ids the server cannot match to a player are skipped, as is a target destroyed on the way.
    /// </summary>
    public void SetAllHitTargets(List<byte> clientIds)
    {
        chaining = true;
        rb.linearVelocity = Vector3.zero;
        rb.isKinematic = true;
        StartCoroutine(ChainCoroutine(clientIds));
    }

    IEnumerator ChainCoroutine(List<byte> clientIds)
    {
        foreach (byte clientId in clientIds)
        {
            PlayerController target = GameManager.Instance.GetPlayer(clientId);
            while (target != null)
            {
                Vector3 toTarget = target.transform.position - transform.position;
                float step = speed * Time.deltaTime;
                if (toTarget.magnitude <= step)
                {
                    transform.position = target.transform.position;
                    break;
                }

                transform.position += toTarget.normalized * step;
                yield return null;
            }
        }

        Destroy(gameObject);
    }

    IEnumerator AutoDestroyCoroutine(float t)
    {
        yield return new WaitForSeconds(t);
        if (!chaining)
            Destroy(gameObject);
    }
}
