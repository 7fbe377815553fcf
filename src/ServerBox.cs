/*
 * Shows one ad record chosen by SetId, which must run before Start because Start's request reads
 * m_id. The record's reply starts a second request for the poster's user record; only after both
 * arrive are the texts, time, avatar and image grid filled. Each grid thumbnail opens a popup with
 * a larger version of the same file. On Android the popup image can be saved to the camera folder
 * or handed to a Java share call, whose result is polled once per second.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using LitJson;

// 广告容器
public class ServerBox : MonoBehaviour
{
    [Serializable]
    public struct DetailStr
    {
        public ToolsEx tools;
        public Text value1;
        public Text value2;
    }

    [Serializable]
    public struct NavBarStr
    {
        public RectTransform transform;
        public GridLayoutGroup navGuid;
        [HideInInspector]
        public float width;
    }

    /// <summary>
    /// preParent holds what ShowPopBar returned, so the close button can give it back to
    /// HidePopBar.
    /// </summary>
    [Serializable]
    public struct ShownStr
    {
        public Transform canvas;
        public RawImage target;
        public Button close;
        public RectTransform transform;
        public Button save;
        public Button share;
        [HideInInspector]
        public Transform preParent;
    }

    public ToolsEx m_tools;
    public RawImage m_pic;
    public Text m_name;
    public Text m_count;
    public Text m_timer;
    public DetailStr m_detail;
    public NavBarStr m_navBar;
    public ShownStr m_shown;
    public Texture m_icon;
    private string m_id;

    void Start()
    {
        var _cmd = GetServerListJsonData();
        MainInit.LockLoading(true, false);
        // The lock is released before the JSON check, so a failed reply does not leave loading
        // locked.
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"), MainInit.BuildPostData(_cmd), (UnityWebRequest __request) => {
            MainInit.UnlockLoading(false);
            var _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if(_json != null)
            {
                AnalysisServerItem(_json);
            }
        }));

        // 通用事件 - 开始
        m_shown.close.onClick.AddListener(()=>
        {
            m_shown.canvas.gameObject.SetActive(false);
            MainInit.HidePopBar(m_shown.canvas.gameObject, m_shown.preParent);
        });
        m_shown.save.onClick.AddListener(()=>
        {
            // SaveImage only calls back on Android, so elsewhere this button shows nothing.
            SaveImage((string __path, byte[] __data)=>
            {
                MainInit.Alert("图片已保存至" + __path);
            });
        });

        m_shown.share.onClick.AddListener(ShareImage);
        // 通用事件 - 结束
    }

    void Update()
    {
        // 更新栏目模型渲染大小
        if(m_navBar.width != Screen.width)
        {
            // Width is stored first, so this block runs once per screen-width change.
            m_navBar.width = Screen.width;

            var _area = m_navBar.transform.rect;
            // 80 units of width are left out before splitting into columns, e.g. width 1000 with 4
            // columns gives cells of 230.
            var _itemSize = (_area.width - 80) / m_navBar.navGuid.constraintCount;
            m_navBar.navGuid.cellSize = new Vector2(_itemSize, _itemSize);
            // Rows round up, so 7 children in 4 columns need 2 rows and a height of (230 + 20) * 2
            // = 500.
            var _rowCount = (int)Math.Ceiling(m_navBar.transform.childCount * 1.0f / m_navBar.navGuid.constraintCount);
            var _height = (_itemSize + 20) * _rowCount;
            m_navBar.transform.sizeDelta = new Vector2(m_navBar.transform.sizeDelta.x, _height);

            StartCoroutine(Resize());
        }
    }

    public void SetId(string __id)
    {
        m_id = __id;
    }

    /// <summary>
    /// Waits one frame so the grid's new size is laid out before AutoHeight measures it.
    /// </summary>
    IEnumerator Resize()
    {
        yield return new WaitForEndOfFrame();
        // 自动背景界面大小 - 完善
        m_detail.tools.AutoHeight();
        m_tools.AutoHeight();
    }

    // 正在等待分享返回结果
    IEnumerator ShareWebWaitForResult(int __tryCount)
    {
        // Starting from 30, this checks once per second: a value other than "Wait" ends with a
        // done message, and after 30 retries it reports a timeout.
        yield return new WaitForSeconds(1);
        string _result = "Wait";
        using (AndroidJavaClass ajc = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
        {
            _result = ajc.GetStatic<string>("ComdKey");
        }
        if(__tryCount > 0)
        {
            if(_result.Equals("Wait"))
            {
                StartCoroutine(ShareWebWaitForResult(__tryCount-1));
            }
            else
            {
                MainInit.Alert("分享完成");
            }
        }
        else
        {
            MainInit.Alert("分享超时，请重新再试");
        }
    }

    // 分享二维码图片
    void ShareImage()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            SaveImage((string __path, byte[] __data)=>
            {
                using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var _unityActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
                    // 图标在主线程编码，分享结果回到主线程轮询
                    var _tex = m_icon as Texture2D;
                    // m_icon must really be a Texture2D, or _tex is null and encoding throws.
                    var _thumb = _tex.EncodeToPNG();
                    _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(()=>
                    {
                        using (AndroidJavaClass tmp = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
                        {
                            // The path and JPEG bytes come from SaveImage, so sharing always saves
                            // a copy first.
                            tmp.CallStatic("WechatShareImage", __path, __data, _thumb, 0);
                            MainInit.RunOnMainThread(()=> StartCoroutine(ShareWebWaitForResult(30)));
                        }
                    }));
                }
            });
        }
    }

    // 保存二维码图片
    void SaveImage(Action<string, byte[]> __cb)
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            // Copies the popup texture at its own size so it can be encoded.
            var _tex = MainInit.ScaleTexture(m_shown.target.texture as Texture2D, m_shown.target.texture.width, m_shown.target.texture.height);

            // 保存图片到手机里
            var _path = "/sdcard/DCIM/Camera";
            // 先检查文件夹是否存在
            if(!Directory.Exists(_path)) 
            {
                Directory.CreateDirectory(_path);
            }

            // 将图片的数据转换成jpg
            var _data = _tex.EncodeToJPG();

            // The file name uses whole seconds from 1970 to local now.
            var _ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            var _name = _path + "/IMG_FJHB_" + Convert.ToInt64(_ts.TotalSeconds) + ".jpg";
            File.WriteAllBytes(_name, _data);

            // The file is written and passed to UpdatePicture before the callback gets its path
            // and bytes.
            MainInit.UpdatePicture(_name);

            __cb(_name, _data);
        }
    }

    void AnalysisServerItem(DecodeJson __data)
    {
        var _them = __data.get<DecodeJson>("list");
        if(_them.getCount() > 0)
        {
            var _item = _them.get<DecodeJson>(0);

            // 加载用户信息-开始
            var _guidID = _item.get<string>("guid_id");
            var _cmd = GetUserJsonData(_guidID);
            MainInit.LockLoading(true, false);
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_userListGet"), MainInit.BuildPostData(_cmd), (UnityWebRequest __request) => {
                MainInit.UnlockLoading(false);
                var _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if(_json != null)
                {
                    var _list = _json.get<DecodeJson>("list");
                    if(_list.getCount() > 0)
                    {
                        var _user = _list.get<DecodeJson>(0);
                        // Image names sit under "_f" then "detail/", the sub-path the list request
                        // asked for in other.dat.pic.
                        var _other = _item.get<DecodeJson>("_f").get<DecodeJson>("detail/");
                        m_name.text = "发布人:" + MainInit.FixString(_user.get<string>("name"), 10);
                        m_detail.value1.text = _item.get<string>("title");
                        m_detail.value2.text = _item.get<string>("detail");
                        SetTimer(_item.get<string>("create_time"));
                        SetPic(_guidID);
                        ImagesLoad(_item.get<string>("id"), _other.get<DecodeJson>("dat"));
                        StartCoroutine(Resize());
                    }
                }
            }));
            // 加载用户信息-结束
        }
    }

    // 得到广告列表指定数量指令数据
    JsonData GetServerListJsonData(bool __mix = false)
    {
        JsonData _cmd = new JsonData();;
        _cmd["count"] = 1;
        _cmd["other"] = new JsonData();
        _cmd["other"]["path"] = "temp_server/";
        _cmd["other"]["dat"] = new JsonData();
        _cmd["other"]["dat"]["pic"] = new JsonData();
        _cmd["other"]["dat"]["pic"].Add("detail/");
        _cmd["where"] = new JsonData();
        // m_id must already be set by SetId when this runs in Start.
        _cmd["where"]["id"] = MainInit.BuildWhere(1, m_id);
        _cmd["dbName"] = "temp_server";
        _cmd["page"] = 0;
        if(__mix) return new JsonData{
            ["server"] = "game_masterShopListGet",
            ["data"] = _cmd
        };
        else return _cmd;
    }

    // 得到用户信息列表指定ID指令数据
    JsonData GetUserJsonData(string __id, bool __mix = false)
    {
        JsonData _cmd = new JsonData();;
        _cmd["where"] = new JsonData();
        _cmd["where"]["guid_id"] = MainInit.BuildWhere(1, __id);
        _cmd["page"] = 0;
        if(__mix) return new JsonData{
            ["server"] = "game_userListGet",
            ["data"] = _cmd
        };
        else return _cmd;
    }

    // 设置时间
    void SetTimer(string __createTime)
    {
        // 先向下取整，再取log，再取浮点，再乘1000
        System.DateTime startTime = new System.DateTime(1970, 1, 1, 8, 0, 0);
        // Appending seven zeros turns seconds into 100-nanosecond ticks, e.g. "1600000000" becomes
        // 16000000000000000 ticks; a non-numeric value throws.
        long l_ts = long.Parse(__createTime + "0000000");   // 此php时间戳到c#的时间戳不够向右补0
        System.TimeSpan toNow = new System.TimeSpan(l_ts);
        // The ticks are added to a 1970 start set eight hours past midnight.
        System.DateTime dt = startTime.Add(toNow);
        m_timer.text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dt);
        var _stamp = Convert.ToInt32((DateTime.Now - dt).TotalSeconds);
        // The shown count is floor(ln(s / 1000 + 1) * 1000) for s seconds elapsed, e.g. 1000
        // seconds gives 693; past 147500 seconds the formula reaches 5000, so "5000+" is shown
        // instead.
        m_count.text = _stamp > 147500 ? "5000+" : Math.Floor(Math.Log(_stamp / 1000f + 1) * 1000).ToString();
    }

    void SetPic(string __guidID)
    {
        StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), (Texture __texture)=>
        {
            m_pic.texture = __texture;
        }, 3600));
    }

    void ImagesLoad(string __id, DecodeJson __images)
    {
        for(var _i = 0; _i < __images.getCount(); ++_i)
        {
            // Each pass copies _i so each closure keeps its own image index.
            var _index = _i;
            var _item = new GameObject();
            var _transform = _item.AddComponent<RectTransform>();
            _transform.SetParent(m_navBar.transform, false);

            var _rawImage = _item.AddComponent<RawImage>();
            // Thumbnails come from the "c" folder and the popup image from the "s" folder, under
            // the same name.
            StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_server/" + __id + "/detail/c/" + __images.get<string>(_index)), (Texture __texture)=>
            {
                _rawImage.texture = __texture;
            }, 3600));

            var _button = _item.AddComponent<Button>();
            _button.onClick.AddListener(()=>
            {
                // While loading is locked another tap is ignored, so a second popup load cannot
                // start on top.
                if(!MainInit.IsLoading())
                {
                    MainInit.LockLoading(true, false);
                    m_shown.preParent = MainInit.ShowPopBar(m_shown.canvas.gameObject);
                    StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_server/" + __id + "/detail/s/" + __images.get<string>(_index)), (Texture __texture)=>
                    {
                        MainInit.UnlockLoading(false);
                        m_shown.target.texture = __texture;
                        // The popup keeps a 40-unit margin and the image's aspect, e.g. width 1040
                        // with an 800×600 texture gives 1000 * 600 / 800 + 40 = 790.
                        var _mh = (m_shown.transform.rect.width - 40) * __texture.height / __texture.width + 40;
                        m_shown.transform.sizeDelta = new Vector2(m_shown.transform.sizeDelta.x, _mh);
                        m_shown.canvas.gameObject.SetActive(true);
                    }, 3600));
                }
            });
        }

        // 自动背景界面大小 - 开始
        var _area = m_navBar.transform.rect;
        var _itemSize = (_area.width - 80) / m_navBar.navGuid.constraintCount;
        m_navBar.navGuid.cellSize = new Vector2(_itemSize, _itemSize);
        // Rows are counted from the image list here, not from childCount as Update does.
        var _rowCount = (int)Math.Ceiling(__images.getCount() * 1.0f / m_navBar.navGuid.constraintCount);
        var _height = (_itemSize + 20) * _rowCount;
        m_navBar.transform.sizeDelta = new Vector2(m_navBar.transform.sizeDelta.x, _height);
        // 自动背景界面大小 - 结束
    }
}
