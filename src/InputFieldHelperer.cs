/*
 * An InputField subclass that adds a static height setter and a reparenting helper.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 输入框：SetBaseDisRectHeight 记下状态栏高度；SetParentTransform 把它移到输入画布下。
/// </summary>
public class InputFieldHelperer : InputField
{
    /// <summary>
    /// Static, so the one value is shared by every instance; it is only stored here.
    /// </summary>
    private static float m_baseDisRectHeight;

    public static void SetBaseDisRectHeight(float __height)
    {
        m_baseDisRectHeight = __height;
    }

    public void SetParentTransform(Transform __parent)
    {
        // Passing false keeps the local position, rotation and scale rather than the world ones.
        transform.SetParent(__parent, false);
    }
}
