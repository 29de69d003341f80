/*
 * Holds a static movement event starting as an empty delegate, so invoking it with no subscribers
 * does nothing.
 */
using UnityEngine;

public class Observer
{
    public static System.Action<float, float, Quaternion, bool, float, float> Movement = delegate {};
}
