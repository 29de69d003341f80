/*
 * A Tower subclass with no members, so it relies entirely on Tower's behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class House : Tower
{
   
}
