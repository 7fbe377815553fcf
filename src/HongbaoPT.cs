/*
 * Drives a form made of a message field, a duration dropdown and a grid of images picked from the
 * gallery. Clicking the add button opens the gallery and instantiates an ImageUploadItem for each
 * loaded picture. Each item's delete callback removes it and shows the add button again. When the
 * screen width changes, Update resizes the grid cells, and once layout settles it asks the shared
 * height tools to refit and calls the SetResize callback. Callers read the result through
 * GetForceTime, GetMessage, GetBasePicGroup and TestField.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HongbaoPT : MonoBehaviour
{
    [Serializable]
    public struct UploadBarStr
    {
        public GridLayoutGroup navGuid;
        public Button          add;

        public ToolsEx         tools;
    }

    [Serializable]
    public struct UploadBarBaseStr
    {
        public UploadBarStr ptr;

        [HideInInspector]
        public float        width;
    }

    public  ToolsEx          m_tools;
    public  UploadBarBaseStr m_uploadPublic;

    public  Dropdown         m_forceTime;
    public  InputField       m_message;

    private Action           m_resize;
    private Action<int>      m_callMinTest;

    private int              m_flag;

    private void Awake()
    {
        m_uploadPublic.width = 0;

        m_flag = 0;
    }

    private void Start()
    {
        m_uploadPublic.ptr.add.onClick.AddListener(delegate ()
        {
            // pickCount is taken at click time and captured by the gallery callback. With three
            // children it is 0, so the picked image is still added but the add button is then
            // hidden. With more than three children the gallery does not open at all.
            int count     = m_uploadPublic.ptr.navGuid.transform.childCount;
            int pickCount = 3 - count;

            if (pickCount >= 0)
            {
                NativeGallery.GetImageFromGallery((path) =>
                {
                    if (path != null)
                    {
                        Texture2D texture = NativeGallery.LoadImageAtPath(path);

                        if (texture != null)
                        {
                            if (pickCount == 0)
                            {
                                m_uploadPublic.ptr.add.gameObject.SetActive(false);
                            }
                            GameObject obj = Instantiate(Resources.Load<GameObject>("ImageUploadItem"), m_uploadPublic.ptr.navGuid.transform);
                            ImageUploadItem item = obj.GetComponent<ImageUploadItem>();
                            item.SetImage(texture);
                            item.SetDel(DelImageVerfy);
                        }
                    }
                }, "选择图片", "image/*");
            }
        });

        m_forceTime.onValueChanged.AddListener(delegate (int index)
        {
            m_flag = index;

            // Listeners hear about every dropdown change, always with an argument of 0.
            m_callMinTest?.Invoke(0);
        });
    }

    private void Update()
    {
        // Width starts at 0, so this runs on the first frame and again after each change in screen
        // width.
        if (m_uploadPublic.width != Screen.width)
        {
            RectTransform uploadBox = m_uploadPublic.ptr.navGuid.GetComponent<RectTransform>();
            // Cells are square: the grid width minus 100, divided by the column count. For
            // example, a 700-wide box with 3 columns gives 200x200 cells, and the box height is
            // set to one cell.
            float pdx = (uploadBox.rect.width - 100) / m_uploadPublic.ptr.navGuid.constraintCount;
            uploadBox.sizeDelta = new Vector2(uploadBox.sizeDelta.x, pdx);
            m_uploadPublic.width = Screen.width;
            m_uploadPublic.ptr.navGuid.cellSize = new Vector2(pdx, pdx);
            // Deferred so that AutoHeight measures after the new cell size has been laid out.
            StartCoroutine(Resize());
        }
    }

    public void SetResize(Action __action)
    {
        m_resize = __action;
    }

    public void SetCallMinTest(Action<int> __action)
    {
        m_callMinTest = __action;
    }

    public int GetFlag()
    {
        return m_flag;
    }

    /**
     * 获取time数值
     * 
     */
    public int GetForceTime()
    {
        // Maps the stored dropdown index to a time value: 0 gives 5, 1 gives 10, 2 gives 15, and
        // any other index gives 0.
        switch (m_flag)
        {
            case 0:
                return 5;
            case 1:
                return 10;
            case 2:
                return 15;
            default:
                return 0;
        }
    }

    public string GetMessage()
    {
        return m_message.text;
    }

    public GridLayoutGroup GetBasePicGroup()
    {
        return m_uploadPublic.ptr.navGuid;
    }

    public bool TestField(ref string __error)
    {
        // The grid counts as empty of images when it has exactly one child.
        if (m_message.text == "" && m_uploadPublic.ptr.navGuid.transform.childCount == 1)
        {
            __error = "展示内容不能都为空";
        }

        // Succeeds only if __error is still empty, so callers must pass in an empty string; an
        // error the caller has already set also yields false.
        return __error == "";
    }

    IEnumerator Resize()
    {
        // Waiting for the end of the frame lets the layout groups apply the new sizes before
        // heights are recomputed.
        yield return new WaitForEndOfFrame();

        m_uploadPublic.ptr.tools.AutoHeight();
        m_tools.AutoHeight();

        m_resize?.Invoke();
    }

    private void DelImageVerfy(ImageUploadItem __item)
    {
        // Destroy takes effect at the end of the frame, so a childCount read in the same frame
        // still includes the removed item.
        m_uploadPublic.ptr.add.gameObject.SetActive(true);
        Destroy(__item.gameObject);
    }
}
