/*
 * An Image that sets its colour to MainInit.GetMainColor() in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ImageColorEx : Image {
    protected override void Awake()
    {
        base.Awake();
        color = MainInit.GetMainColor();
    }
}
