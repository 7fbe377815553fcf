/*
 * Drives a form with two image upload grids, a message field and a share-type dropdown, and
 * exposes getters plus a validation call for the code that submits it. Each grid's add button
 * opens the device gallery through NativeGallery and adds an ImageUploadItem, capping images by
 * comparing the grid's child count with a fixed maximum (1 for public, 3 for verify). Update
 * resizes both grids whenever the screen width changes, and Resize then re-runs the ToolsEx height
 * fitting and the callback given to SetResize once layout has settled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HongbaoHB : MonoBehaviour
{
    [System.Serializable]
    public struct UploadBarStr {
        public GridLayoutGroup navGuid;
        public Button add;
        public ToolsEx tools;
    }

    [System.Serializable]
    public struct UploadBarBaseStr {
        public UploadBarStr ptr;
        [HideInInspector]
        public float width;
    }

    public ToolsEx m_tools;
    public UploadBarBaseStr m_uploadPublic;
    public UploadBarStr m_uploadVerify;
    public InputField m_message;
    public Dropdown m_shareTo;

    System.Action m_resize;

    void Awake() {
        m_uploadPublic.width = 0;
    }

    // Start is called before the first frame update
    void Start()
    {
        m_uploadPublic.ptr.add.onClick.AddListener(
            delegate(){
                // _index is the room left, read when the button is clicked. With max 1 and one
                // child it is 0, so the picked image is the last one allowed and the add button
                // hides. With two children it is -1 and the gallery never opens.
                int _count = m_uploadPublic.ptr.navGuid.transform.childCount;
                int _max = 1;
                int _index = _max - m_uploadPublic.ptr.navGuid.transform.childCount;
                if (_index >= 0) {
                    NativeGallery.GetImageFromGallery(delegate(string path) {
                        // A null path means the picker was dismissed, and a null texture means
                        // loading failed; either way nothing is added and the add button keeps its
                        // state.
                        if (path == null) {
                            return;
                        }
                        Texture2D _texture = NativeGallery.LoadImageAtPath(path);
                        if (_texture != null)
                        {
                            if(_index == 0){
                                m_uploadPublic.ptr.add.gameObject.SetActive(false);
                            }
                            ImageUploadItem _item = Instantiate(Resources.Load<GameObject>("ImageUploadItem"), m_uploadPublic.ptr.navGuid.transform).GetComponent<ImageUploadItem>();
                            _item.SetImage(_texture);
                            _item.SetDel(DelImageVerfy);
                        }
                    }, "选择图片", "image/*");
                }
            }
        );

        m_uploadVerify.add.onClick.AddListener(
            delegate(){
                int _count = m_uploadVerify.navGuid.transform.childCount;
                int _max = 3;
                // Same room calculation with a maximum of 3: three children give 0, so the image
                // picked then hides the add button.
                int _index = _max - m_uploadVerify.navGuid.transform.childCount;
                if (_index >= 0) {
                    NativeGallery.GetImageFromGallery(delegate(string __path) {
                        if (__path == null) {
                            return;
                        }
                        Texture2D _texture = NativeGallery.LoadImageAtPath(__path);
                        if (_texture != null)
                        {
                            if(_index == 0){
                                m_uploadVerify.add.gameObject.SetActive(false);
                            }
                            ImageUploadItem _item = Instantiate(Resources.Load<GameObject>("ImageUploadItem"), m_uploadVerify.navGuid.transform).GetComponent<ImageUploadItem>();
                            _item.SetImage(_texture);
                            _item.SetDel(DelImageVerfy);
                        }
                    }, "选择图片", "image/*");
                }
            }
        );
    }

    // Update is called once per frame
    void Update()
    {
        float _screenWidth = Screen.width;
        if (m_uploadPublic.width != _screenWidth) {
            RectTransform _rtransform = m_uploadPublic.ptr.navGuid.GetComponent<RectTransform>();
            // Cell size splits the grid's width, less 100, by the column constraint; for example,
            // width 700 with constraintCount 3 gives 200. The grid's height is set to one cell, so
            // it shows a single row.
            float _cellSize = (_rtransform.rect.width - 100) / (float)m_uploadPublic.ptr.navGuid.constraintCount;
            _rtransform.sizeDelta = new Vector2(_rtransform.sizeDelta.x, _cellSize);
            m_uploadPublic.width = Screen.width;
            m_uploadPublic.ptr.navGuid.cellSize = new Vector2(_cellSize, _cellSize);
            RectTransform _rtransform2 = m_uploadVerify.navGuid.GetComponent<RectTransform>();
            // The verify grid is divided by the public grid's constraintCount, not its own.
            float _cellSize2 = (_rtransform2.rect.width - 100) / (float)m_uploadPublic.ptr.navGuid.constraintCount;
            _rtransform2.sizeDelta = new Vector2(_rtransform2.sizeDelta.x, _cellSize2);
            m_uploadVerify.navGuid.cellSize = new Vector2(_cellSize2, _cellSize2);

            StartCoroutine(Resize());
        }
    }

    public void SetResize(System.Action __action) {
        m_resize = __action;
    }

    public string GetMessage() {
        return m_message.text;
    }

    public GridLayoutGroup GetBasePicGroup() {
        return m_uploadPublic.ptr.navGuid;
    }

    public GridLayoutGroup GetVerifyPicGroup() {
        return m_uploadVerify.navGuid;
    }

    /// <summary>
    /// Maps the dropdown index to a share code: 0 gives "A", 1 gives "B", and anything else falls
    /// back to "A".
    /// </summary>
    public string GetShareType() {
        switch (m_shareTo.value) {
        case 0:
            return "A";
        case 1:
            return "B";
        default:
            return "A";
        }
    }

    /// <summary>
    /// Returns true only when __error is still "" afterwards, so the caller must pass in an empty
    /// string. A child count of exactly 1 in the public grid is treated as no poster image.
    /// </summary>
    public bool TestField(ref string __error) {
        if (m_uploadPublic.ptr.navGuid.transform.childCount == 1) {
            __error = "海报图不能为空";
        }
        return __error != "" ? false : true;
    }

    /// <summary>
    /// Runs after the end of the frame so the grids' new sizes are applied before the nested
    /// ToolsEx instances and then the outer one recompute heights, inner to outer.
    /// </summary>
    IEnumerator Resize() {
        yield return new WaitForEndOfFrame();
        m_uploadPublic.ptr.tools.AutoHeight();
        m_uploadVerify.tools.AutoHeight();
        m_tools.AutoHeight();
        if (m_resize != null) {
            m_resize();
        }
    }

    /// <summary>
    /// Both grids register this as their delete handler. Here only the item's GameObject is
    /// destroyed; its texture is left alone.
    /// </summary>
    private void DelImageVerfy(ImageUploadItem __item) {
        // The add button of the bar the image was in shows again.
        bool _isVerify = __item.transform.parent == m_uploadVerify.navGuid.transform;
        (_isVerify ? m_uploadVerify.add : m_uploadPublic.ptr.add).gameObject.SetActive(true);
        Destroy(__item.gameObject);
    }
}
