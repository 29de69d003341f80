/*
 * Holds an arrow's team and shot state; once shot, any collision logs the hit object's name and
 * destroys the arrow one second later.
 */
using System.Collections;
using UnityEngine;

public class ArrowBehaviour : MonoBehaviour
{
    Team team;
    bool shot = false;
    
    public void SetShot(){
        shot = true;
    }

    public void SetTeam(Team team){
        this.team = team;
    }

    private void Awake()
    {
        Debug.Log("Arrow spawned");
    }

    private void OnCollisionEnter(Collision other)
    {
        // Collisions before SetShot do nothing; each later collision starts another timer.
        if(shot)
        {
            Debug.Log(other.gameObject.name);
            StartCoroutine(Destroy());
        }
    }

    private IEnumerator Destroy()
    {
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
