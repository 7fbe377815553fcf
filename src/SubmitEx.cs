/*
 * A Button whose state colours are all white, so its tint looks the same in every state, and which
 * adds a long press. Pointer-down starts a coroutine that waits longBuffer.sec seconds and then
 * calls the action set through onLongTouch. Pointer-up stops that coroutine, so the action fires
 * only when the press lasts the full delay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

public class SubmitEx : Button, IPointerDownHandler, IPointerUpHandler {
    [Serializable]
    public struct LongStr {
        public UnityAction touch;
        public float sec;
        public Coroutine iem;
    }
    private LongStr longBuffer;

    protected override void Awake() {
        base.Awake();
        ColorBlock _color = colors;
        _color.normalColor = Color.white;
        _color.highlightedColor = Color.white;
        _color.pressedColor = Color.white;
        _color.selectedColor = Color.white;
        _color.disabledColor = Color.white;
        colors = _color;
        // The long-press delay in seconds, one by default.
        longBuffer.sec = 1;
    }

    public override void OnPointerDown(PointerEventData __data)  {
        base.OnPointerDown(__data);
        if (longBuffer.touch != null) {
            // The coroutine starts only when an action is registered.
            longBuffer.iem = StartCoroutine(TouchDown());
        }
    }

    public override void OnPointerUp(PointerEventData __data) {
        base.OnPointerUp(__data);
        if (longBuffer.iem != null) {
            StopCoroutine(longBuffer.iem);
        }
    }

    /// 长按
    //
    public void onLongTouch(UnityAction __action) {
        longBuffer.touch = __action;
    }

    IEnumerator TouchDown() {
        yield return new WaitForSeconds(longBuffer.sec);
        if (longBuffer.touch != null) {
            longBuffer.touch();
        }
    }
}
