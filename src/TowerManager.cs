/*
 * An empty MonoBehaviour; it declares no fields or methods.
 */
using Assets.Scripts.ClientNetcode;
using Assets.Scripts.Helpers;
using UnityEngine;


public class TowerManager : MonoBehaviour
{
    
}
