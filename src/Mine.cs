/*
 * Shows the signed-in user's profile page: one combined request fetches the user record and the
 * unread-letter count, and the replies fill the name, balances, VIP badge, avatar and mail badge.
 * Start also wires every button, which mostly opens other canvases through MainInit by name, and
 * reads the city from the Android activity (other platforms get a fixed text). Update resizes the
 * VIP banner whenever the screen width changes, then Resize waits one frame before the ToolsEx
 * helpers recompute their heights.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using LitJson;
using System.Globalization;

// 个人中心
public class Mine : MonoBehaviour
{
    /// <summary>
    /// Header widgets filled by AnalysisMineData; vip and city are only ever switched on, by
    /// SetVip.
    /// </summary>
    [Serializable]
    public struct InforStr
    {
        public GameObject vip;
        public RawImage pic;
        public Text idAndName;
        public Text city;
        public Text money;
        public Text moneyTask;
        public Text moneyJoin;
    }

    /// <summary>
    /// Banner at the top; width is the last Screen.width Update handled, and imageRat is height per
    /// unit of width.
    /// </summary>
    [Serializable]
    public struct VipTopStr
    {
        public RectTransform transform;
        public float imageRat;
        public Button submit;
        public ToolsEx tools;
        [HideInInspector]
        public float width;
    }

    /// <summary>
    /// modName picks the action in Start's click handler; name is passed as the pushed canvas's
    /// title.
    /// </summary>
    [Serializable]
    public struct ItemStr
    {
        public Button submit;
        public string name;
        public string modName;
    }

    [Serializable]
    public struct MenuStr
    {
        public Button chongzhi;
        public Button cash;
        public Button cashJoin;
        public Button look;
    }

    [Serializable]
    public struct MailStr
    {
        public Button submit;
        public GameObject countObj;
        public Text count;
    }

    public ToolsEx m_tools;
    public InforStr m_infor;
    public VipTopStr m_vipTop;
    public ItemStr[] m_items;
    public MenuStr m_menus;
    public Button[] m_orders;
    public MailStr m_mail;
    public Button m_exit;
    public Button m_note;

    void Awake()
    {
        // A zero width never equals a real Screen.width, so the first Update always sizes the
        // banner.
        m_vipTop.width = 0;
    }

    void Start()
    {
        // 初始化-开始
        var _cmd = new JsonData();
        // Replies come back in "datas" in the order the commands are added: index 0 is the user
        // record and index 1 the letter count, which the callback reads by position.
        _cmd["serverDatas"] = new JsonData();
        _cmd["serverDatas"].Add(GetMineJsonData(true));
        _cmd["serverDatas"].Add(GetLetterNewCaseJsonData(true));
        // The callback unlocks loading before checking the JSON, so a failed or invisible reply
        // still releases the lock.
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(_cmd), (UnityWebRequest __request) => {
            MainInit.UnlockLoading(false);
            var _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if(_json != null)
            {
                var _datas = _json.get<DecodeJson>("datas");
                AnalysisMineData(_datas.get<DecodeJson>(0));
                AnalysisLetterNewCase(_datas.get<DecodeJson>(1));
            }
        }));
        // 初始化-结束

        // 通用事件初始化-开始
        foreach(var _item in m_items)
        {
            // Since C# 5 each foreach pass has its own _item, so each listener keeps its own
            // entry.
            _item.submit.onClick.AddListener(()=>
            {
                // "Children" and "Vip" switch tabs by index instead of pushing a canvas named
                // after modName.
                if(_item.modName == "Children")
                {
                    MainInit.SwitchTo(1);
                }
                else if(_item.modName == "Vip")
                {
                    MainInit.SwitchTo(3);
                }
                else
                {
                    MainInit.PushCanvas(_item.modName, _item.name, null);
                }
            });
        }
        foreach(var _item in m_orders)
        {
            _item.onClick.AddListener(()=>
            {
                // The order button's GameObject name becomes the TaskOrder state.
                var _obj = MainInit.PushCanvas("TaskOrder", "任务管理", null);
                _obj.GetComponent<TaskOrder>().SetState(_item.name);
            });
        }
        m_vipTop.submit.onClick.AddListener(()=>
        {
            MainInit.SwitchTo(3);
        });
        m_menus.look.onClick.AddListener(()=>
        {
            MainInit.PushCanvas("Look", "明细", null);
        });
        m_menus.cash.onClick.AddListener(()=>
        {
            MainInit.PushCanvas("Cash", "金币提现", null);
        });
        m_menus.cashJoin.onClick.AddListener(()=>
        {
            MainInit.PushCanvas("CashJoin", "邀请币提现", null);
        });
        m_menus.chongzhi.onClick.AddListener(()=>
        {
            MainInit.PushCanvas("Chongzhi", "任务币充值", null);
        });
        m_mail.submit.onClick.AddListener(()=>
        {
            MainInit.PushCanvas("Mail", "站内信", MailBack);
        });
        m_note.onClick.AddListener(()=>
        {
            MainInit.PushCanvas("Note", "隐私政策与服务协议", null);
        });
        m_exit.onClick.AddListener(()=>
        {
            MainInit.MessageShow("是否确定退出该账号和应用程序？",()=>
            {
                // The stored guid is overwritten before the app quits.
                MainInit.SaveMyGuid("");
                Application.Quit();
            });
        });
        // 通用事件初始化-结束

        // 平台特色初始化-开始
        if(Application.platform == RuntimePlatform.Android)
        {
            using(AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                var _unityActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
                // The Java call runs on the Android UI thread; SetCity touches Unity UI, so it is
                // sent back through RunOnMainThread.
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(()=>
                {
                    // The city comes from the activity's mMapHelper field, and is shown on the main
                    // thread. Other platforms show "未知" instead.
                    var _mapHelper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
                    var _city = _mapHelper.Call<string>("GetCity");
                    MainInit.RunOnMainThread(()=> SetCity(_city));
                }));
            }
        }
        else
        {
            SetCity("未知");
        }
        // 平台特色初始化-结束
    }

    void Update()
    {
        if(m_vipTop.width != Screen.width)
        {
            // Height follows the banner's current width, e.g. width 1000 with imageRat 0.4 gives
            // 400.
            var _height = m_vipTop.transform.rect.width * m_vipTop.imageRat;
            m_vipTop.transform.sizeDelta = new Vector2(m_vipTop.transform.sizeDelta.x, _height);
            // Recording the width makes this run once per width change, not every frame.
            m_vipTop.width = Screen.width;

            StartCoroutine(Resize());
        }
    }

    IEnumerator Resize()
    {
        // Waiting for frame end lets layout apply the new banner size before AutoHeight measures
        // it.
        yield return new WaitForEndOfFrame();
        // 自动背景界面大小 - 完善
        m_vipTop.tools.AutoHeight();
        m_tools.AutoHeight();
    }

    IEnumerator MailBack(GameObject __obj)
    {
        // Passed to PushCanvas as the Mail canvas's callback; it reloads only when the Mail
        // component sets its flush mark.
        if(__obj.GetComponent<Mail>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    void SetCity(string __city)
    {
        m_infor.city.text = __city + "城主";
    }

    void SetPic(string __guidID)
    {
        StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), (Texture __texture)=>
        {
            m_infor.pic.texture = __texture;
        }, 3600));
    }

    void SetVip(bool __isVip)
    {
        if(__isVip)
        {
            m_infor.vip.SetActive(true);
            m_infor.city.gameObject.SetActive(true);
        }
    }

    void SetMailCount(int __count)
    {
        // Zero or a negative count hides the badge and leaves the old number in place.
        m_mail.countObj.SetActive(__count > 0);
        if(__count > 0)
        {
            m_mail.count.text = __count.ToString();
        }
    }

    void AnalysisMineData(DecodeJson __data)
    {
        var _list = __data.get<DecodeJson>("list");
        if(_list.getCount() > 0)
        {
            var _item = _list.get<DecodeJson>(0);
            // The guid is left-padded to six digits, e.g. "42" shows as "(000042)" in a smaller
            // size tag; an empty list leaves every field untouched.
            m_infor.idAndName.text = _item.get<string>("name") + "<size=40>(" + (_item.get<string>("guid_id") ?? "").PadLeft(6, '0') + ")</size>";
            // decimal.Parse throws on a null or non-numeric value; it reads the server's dot
            // whatever the device's culture and keeps every digit of the amount. N4 gives four
            // decimals with grouping, e.g. 1234.5 → "1,234.5000".
            m_infor.money.text = "金币<color=#FF0000FF>" + string.Format("{0:N4}", decimal.Parse(_item.get<string>("money"), CultureInfo.InvariantCulture)) + "</color>";
            m_infor.moneyTask.text = "任务币<color=#FF0000FF>" + string.Format("{0:N4}", decimal.Parse(_item.get<string>("money_task"), CultureInfo.InvariantCulture)) + "</color>";
            m_infor.moneyJoin.text = "邀请币<color=#FF0000FF>" + string.Format("{0:N4}", decimal.Parse(_item.get<string>("money_join"), CultureInfo.InvariantCulture)) + "</color>";
            // Only the exact string "Y" counts as VIP.
            SetVip(_item.get<string>("is_vip") == "Y");
            SetPic(_item.get<string>("guid_id"));
        }
    }

    void AnalysisLetterNewCase(DecodeJson __data)
    {
        var _list = __data.get<DecodeJson>("list");
        // Reads the alias that GetLetterNewCaseJsonData asks the server to name "count_id".
        SetMailCount(_list.get<int>("count_id"));
    }

    // 得到用户信息列表指定ID指令数据
    JsonData GetMineJsonData(bool __mix = false)
    {
        // Asks for page 0 with one row whose guid_id matches the current user; __mix wraps it as a
        // sub-command for game_mixPost.
        JsonData _cmd = new JsonData();;
        _cmd["page"] = 0;
        _cmd["count"] = 1;
        _cmd["admin"] = true;
        _cmd["where"] = new JsonData();
        _cmd["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if(__mix) return new JsonData{
            ["server"] = "game_userListGet",
            ["data"] = _cmd
        };
        else return _cmd;
    }

    // 得到未读新信件数指令数据
    JsonData GetLetterNewCaseJsonData(bool __mix = false)
    {
        var _cmd = new JsonData();
        _cmd["dbName"] = "temp_letter";
        _cmd["wheres"] = new JsonData();
        var _wItem = new JsonData();
        _wItem["note"] = new JsonData();
        _wItem["note"]["n"] = "?";
        _wItem["note"]["w"] = new JsonData();
        // Counts temp_letter rows sent to this user whose o_state is "A".
        _wItem["note"]["w"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _wItem["note"]["w"]["o_state"] = MainInit.BuildWhere(1, "A");
        _cmd["wheres"].Add(_wItem);
        _cmd["caladdine"] = new JsonData();
        _cmd["caladdine"]["id"] = "count_id";
        if(__mix) return new JsonData{
            ["server"] = "game_masterShopNoteFastGet",
            ["data"] = _cmd
        };
        else return _cmd;
    }
}
