/*
 * A RawImage that sets its colour to MainInit.GetMainColor() in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class RawImageColorEx : RawImage {
    protected override void Awake()
    {
        base.Awake();
        color = MainInit.GetMainColor();
    }
}
