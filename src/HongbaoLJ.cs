/*
 * Drives a form with a title, message, share-type dropdown, two image upload grids and a list of
 * up to three StepItem entries, and exposes getters plus a validation call for the code that
 * submits it. Image adding, grid sizing and share type follow the same rules as the other upload
 * form: child count against a maximum of 1 or 3, cell size from screen width, and a deferred
 * Resize. Start creates the first step, and the addNew button appends more; each step is anchored
 * below the one before it and reports size changes back so the nested ToolsEx heights and the
 * SetResize callback re-run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HongbaoLJ : MonoBehaviour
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

    [System.Serializable]
    public struct UpdateBarStepStr {
        public RectTransform canvas;
        public ToolsEx tools;
        public Button addNew;
    }

    public ToolsEx m_tools;
    public UploadBarBaseStr m_uploadPublic;
    public UploadBarStr m_uploadVerify;
    public UpdateBarStepStr m_uploadStep;
    /// <summary>
    /// Steps in creation order; index 0 always exists after Start, and TestField depends on it.
    /// </summary>
    private List<StepItem> m_uploadStepList;
    public InputField m_message;
    public InputField m_title;
    public Dropdown m_shareTo;
    /// <summary>
    /// Handed to each StepItem when it is created, so SetScrollRect has to run before Start for the
    /// first step to receive it.
    /// </summary>
    private ScrollRect m_scrollRect;

    System.Action m_resize;

    void Awake() {
        m_uploadPublic.width = 0;
        m_uploadStepList = new List<StepItem>();
    }

    // Start is called before the first frame update
    void Start()
    {
        m_uploadPublic.ptr.add.onClick.AddListener(
            delegate(){
                // _index is the room left when clicked: with max 1, one child gives 0, so the
                // picked image hides the add button, and two children give -1, so nothing opens.
                int _count = m_uploadPublic.ptr.navGuid.transform.childCount;
                int _max = 1;
                int _index = _max - m_uploadPublic.ptr.navGuid.transform.childCount;
                if (_index >= 0) {
                    NativeGallery.GetImageFromGallery(delegate(string path) {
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
                // Same room calculation with a maximum of 3 for the verify grid.
                int _index = _max - m_uploadVerify.navGuid.transform.childCount;
                if (_index >= 0) {
                    NativeGallery.GetImageFromGallery(delegate(string path) {
                        if (path == null) {
                            return;
                        }
                        Texture2D _texture = NativeGallery.LoadImageAtPath(path);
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

        // One step is created up front, which is what makes m_uploadStepList[0] valid in
        // TestField.
        AddUploadStep();
        m_uploadStep.addNew.onClick.AddListener(AddUploadStep);
    }

    // Update is called once per frame
    void Update()
    {
        float _screenWidth = Screen.width;
        if (m_uploadPublic.width != _screenWidth) {
            RectTransform _rtransform = m_uploadPublic.ptr.navGuid.GetComponent<RectTransform>();
            // Example: a grid 700 wide with constraintCount 3 gives (700 - 100) / 3 = 200 per
            // cell, and the grid's height becomes one cell.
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

    public void SetScrollRect(ScrollRect __scrollRect) {
        m_scrollRect = __scrollRect;
    }

    public string GetMessage() {
        return m_message.text;
    }

    public string GetTitle() {
        return m_title.text;
    }

    public GridLayoutGroup GetBasePicGroup() {
        return m_uploadPublic.ptr.navGuid;
    }

    public GridLayoutGroup GetVerifyPicGroup() {
        return m_uploadVerify.navGuid;
    }

    public List<StepItem> GetStepList() {
        return m_uploadStepList;
    }

    /// <summary>
    /// Dropdown index 0 gives "A", 1 gives "B", and any other index falls back to "A".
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
    /// Later checks overwrite earlier messages, so only one error is reported: a missing cover
    /// image beats an empty title, and an empty first step beats an empty title. The step check
    /// runs only when a cover image exists. The result is true only if __error is still "", so the
    /// caller must start with an empty string.
    /// </summary>
    public bool TestField(ref string __error) {
        StepItem _firstStep = m_uploadStepList[0];
        if (m_title.text == "") {
            __error = "分享标题不能为空";
        }
        if (m_uploadPublic.ptr.navGuid.transform.childCount == 1) {
            __error = "封面图不能为空";
        }
        else if (_firstStep.IsUpdate() == false && _firstStep.GetText() == "") {
            __error = "推广内容不能为空";
        }
        return __error != "" ? false : true;
    }

    /// <summary>
    /// Deferred to the end of the frame so new sizes are applied before the three nested ToolsEx
    /// and then the outer one recompute heights, inner to outer.
    /// </summary>
    IEnumerator Resize() {
        yield return new WaitForEndOfFrame();
        m_uploadPublic.ptr.tools.AutoHeight();
        m_uploadVerify.tools.AutoHeight();
        m_uploadStep.tools.AutoHeight();
        m_tools.AutoHeight();
        if (m_resize != null) {
            m_resize();
        }
    }

    /// <summary>
    /// Refuses a fourth step with an alert. Otherwise it instantiates a StepItem, records it, and
    /// ties its tools to the previous step's RectTransform so it lays out below it. The first step
    /// has no previous one and is not tied.
    /// </summary>
    private void AddUploadStep() {
        int _uploadStepCount = m_uploadStepList.Count;
        if (_uploadStepCount >= 3) {
            MainInit.Alert("推广最多添加3条");
            return;
        }
        GameObject _step = Instantiate(Resources.Load<GameObject>("StepItem"), m_uploadStep.canvas);
        StepItem _stepItem = _step.GetComponent<StepItem>();
        m_uploadStepList.Add(_stepItem);
        _stepItem.SetScrollRectBase(m_scrollRect);
        if (_uploadStepCount > 0) {
            StepItem _prevStep = m_uploadStepList[_uploadStepCount - 1];
            _stepItem.SetToolsBottomTop(_prevStep.GetComponent<RectTransform>());
        }
        // The step's own resize refits only the step container and the outer form, skipping the
        // image grids, then notifies the SetResize callback if one was given.
        _stepItem.SetResize(delegate() {
            m_uploadStep.tools.AutoHeight();
            m_tools.AutoHeight();
            if (m_resize != null) {
                m_resize();
            }
        });
    }

    private void DelImageVerfy(ImageUploadItem __item) {
        // The add button of the bar the image was in shows again.
        bool _isVerify = __item.transform.parent == m_uploadVerify.navGuid.transform;
        (_isVerify ? m_uploadVerify.add : m_uploadPublic.ptr.add).gameObject.SetActive(true);
        // The texture is destroyed along with the item, releasing the image loaded from the
        // gallery.
        Destroy(__item.m_image.texture);
        Destroy(__item.gameObject);
    }
}
