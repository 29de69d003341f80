// Stand-in for the Joystick Pack asset (FixedJoystick, DynamicJoystick): not the asset. There is no
// touch screen: the host moves the stick through SetInput.
using UnityEngine;

public class Joystick : MonoBehaviour
{
    private Vector2 input;

    /// <summary>The stick's position, each axis in [-1, 1].</summary>
    public float Horizontal => input.x;
    public float Vertical => input.y;

    /// <summary>The host's part: where the player's thumb holds the stick (0, 0 when released).</summary>
    public void SetInput(float horizontal, float vertical) =>
        input = new Vector2(Mathf.Clamp(horizontal, -1f, 1f), Mathf.Clamp(vertical, -1f, 1f));
}

public class FixedJoystick : Joystick { }

public class DynamicJoystick : Joystick { }
