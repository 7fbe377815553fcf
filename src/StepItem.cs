/*
 * Component for one step entry that pairs a text field with a grid of picked images. The add
 * button opens the device gallery, loads the chosen picture and adds an ImageUploadItem prefab to
 * the grid, hiding the button once the slot limit is reached; deleting an item shows it again.
 * Each frame, a change in screen width resizes the grid cells, then one frame later the tools
 * height and the registered resize callback run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StepItem : MonoBehaviour
{
    [Serializable]
    public struct UploadBarStr
    {
        public GridLayoutGroup navGuid;
        public Button add;
        [HideInInspector]
        public float width;
    }
    public InputField m_input;
    public ToolsEx m_tools;
    public UploadBarStr m_ptr;

    System.Action m_resize;

    // Start is called before the first frame update
    void Start()
    {
        m_ptr.add.onClick.AddListener(() => {
            int max = 1;
            // Free slots left: with max 1, an empty grid gives 1, one child gives 0, and two
            // children give -1, which skips the picker.
            int count = max - m_ptr.navGuid.transform.childCount;
            if(count >= 0)
            {
                //选择图片
                NativeGallery.GetImageFromGallery(__path =>
                {
                    if (__path != null)
                    {
                        //通过路径加载图片文件
                        Texture2D tex = NativeGallery.LoadImageAtPath(__path);
                        if (tex != null)
                        {
                            // The computed count is captured before the picker opens, so a count
                            // of 0 means this pick fills the last slot and the add button is
                            // hidden.
                            if(count == 0)
                            {
                                m_ptr.add.gameObject.SetActive(false);
                            }

                            //实例化预制体
                            GameObject item = GameObject.Instantiate(Resources.Load<GameObject>("ImageUploadItem"), m_ptr.navGuid.transform);
                            ImageUploadItem script = item.GetComponent<ImageUploadItem>();
                            script.SetImage(tex);
                            // The item's delete callback destroys it and re-enables the add
                            // button.
                            script.SetDel(__obj =>
                            {
                                DelImageSteps(__obj);
                            }
                            );
                        }
                    }
                }, "选择图片");
            }
        });
    }

    private void Update()
    {
        if (m_ptr.width != Screen.width)
        {
            // Square cell side from the grid width less 100, split across the columns: a 700-wide
            // grid with 3 columns gives 200, which is also used as the grid's height.
            float width = (m_ptr.navGuid.GetComponent<RectTransform>().rect.width - 100) / m_ptr.navGuid.constraintCount;
            m_ptr.width = Screen.width;
            RectTransform rect = m_ptr.navGuid.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, width);
            m_ptr.navGuid.cellSize = new Vector2(width, width);
            StartCoroutine(WillResize());
        }
    }

    public void SetScrollRectBase(ScrollRect __scrollRectBase)
    {
        GetComponent<InputFunc>().SetScrollRectBase(__scrollRectBase);
    }

    public void SetResize(Action __action)
    {
        m_resize = __action;
    }

    public void SetToolsBottomTop(RectTransform __transform)
    {
        m_tools.SetKeeyBottom(true, __transform);
    }

    public bool IsUpdate()
    {
        // True only when the grid holds more than one child.
        return m_ptr.navGuid.transform.childCount > 1;
    }

    public string GetText()
    {
        return m_input.text;
    }

    /// <summary>
    /// Returns the bytes of the first child that has an ImageUploadItem, or null when none does.
    /// </summary>
    public byte[] GetUpdate()
    {
        //获取图片
        for (int i = 0; i < m_ptr.navGuid.transform.childCount; i++)
        {
            ImageUploadItem ptr = m_ptr.navGuid.transform.GetChild(i).GetComponent<ImageUploadItem>();
            if(ptr != null)
            {
                return ptr.GetUploadBytes();
            }
        }
        return null;
    }


    void DelImageSteps(ImageUploadItem __item)
    {
        // Deleting frees a slot, so the add button is shown again before the item is destroyed.
        m_ptr.add.gameObject.SetActive(true);
        Destroy(__item.gameObject);
    }

    IEnumerator WillResize()
    {
        // Waiting until end of frame lets the new cell size take effect before AutoHeight runs and
        // the owner's resize callback fires.
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
        m_resize?.Invoke();
    }
}
