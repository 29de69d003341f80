/*
 * Jump button using the press, hold and release flags of AndroidButton.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AndroidJump : AndroidButton
{
    
}
