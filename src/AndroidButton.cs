using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// Touch button with keyboard-like flags. Down and Up stay true only until the end of the frame in
/// which they were set.
/// </summary>
public class AndroidButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public bool IsDown;
    public bool IsHold;
    public bool IsUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        StartCoroutine(DownPressed());
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        StartCoroutine(UpReleased());
    }

    /// <summary>
    /// Hold turns on only after Down clears, unlike GetKey, which is also true on the press frame,
    /// and not when the button was released in that same frame.
    /// </summary>
    IEnumerator DownPressed()
    {
        IsDown = true;
        yield return new WaitForEndOfFrame();
        IsDown = false;
        IsHold = !IsUp;
    }

    IEnumerator UpReleased()
    {
        IsUp = true;
        IsHold = false;
        yield return new WaitForEndOfFrame();
        IsUp = false;
    }
}
