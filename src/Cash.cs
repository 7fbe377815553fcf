/*
 * Withdraws from the coin balance (金币) in fixed tiers. Start batches five queries into one
 * game_mixPost request. The response's datas array is read by position, so the order in
 * serverDatas must stay in step with the indexes used in the callback. The analysis methods fill
 * m_navBar, and SubmitCash checks it in a fixed order before a confirmed DoCash posts a
 * temp_cashset record and reloads the canvas. The tier buttons act as a single choice stored in
 * m_navBar.flag. GetMoney, GetSetID and GetMvpCount map that index to an amount, a record id and a
 * required subordinate count.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class Cash : MonoBehaviour {
  /// <summary>
  /// One tier button. count is the number of withdrawals left for this tier: the limit from the
  /// limits file minus the server's count for that amount. It stays 0 if the file text does not
  /// parse.
  /// </summary>
  [Serializable]
  public struct ButtonsStr {
    public Button target;
    public GameObject flag;
    public GameObject detail;
    [HideInInspector]
    public int count;
  }
  [Serializable]
  public struct NavBarStr {
    public GridLayoutGroup navGuid;
    public ButtonsStr[] buttons;
    [HideInInspector]
    public float width;
    [HideInInspector]
    public int flag;
    [HideInInspector]
    public int cashCount;
    [HideInInspector]
    public int mvpCount;
    [HideInInspector]
    public bool isVip;
    [HideInInspector]
    public bool isWechat;
    [HideInInspector]
    public bool isNextDay;
    [HideInInspector]
    public bool zfbEn;
    [HideInInspector]
    public float remain;
    [HideInInspector]
    public int level;
    [HideInInspector]
    public string vipDate;
  }
  public NavBarStr m_navBar;
  public Button m_look;
  public Button m_submit;
  public Text m_title;
  public Text m_detail;
  /// <summary>
  /// These defaults make SubmitCash refuse if no data has arrived. A flag of -1 gives an amount of
  /// 0, and an empty vipDate fails the length test.
  /// </summary>
  private void Awake() {
    m_navBar.width = 0f;
    m_navBar.flag = -1;
    m_navBar.cashCount = 0;
    m_navBar.mvpCount = 0;
    m_navBar.remain = 0;
    m_navBar.level = 0;
    m_navBar.vipDate = "";
  }
  private void Start() {
    JsonData _jsonData = new JsonData() {
      ["serverDatas"] = new JsonData() {
        GetCashSetCase1JsonData(true),
        GetCashSetCase2JsonData(true),
        GetMineJsonData(true),
        GetCashCoinJsonData(true),
        GetUserCountJsonData(true)
      }
    };
    MainInit.LockLoading();
    StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(_jsonData), delegate (UnityEngine.Networking.UnityWebRequest __request) {
      MainInit.UnlockLoading();
      DecodeJson _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (_json != null) {
        DecodeJson _datas = _json.get<DecodeJson>("datas");
        // Index 0 is the 24-hour withdrawal count, 2 is the user row, 4 is the subordinate sum, 3
        // is the limits file and 1 holds the per-amount counts.
        AnalysisCashSetCase(_datas.get<DecodeJson>(0));
        AnalysisMineData(_datas.get<DecodeJson>(2), _datas.get<DecodeJson>(4));
        AnalysisCashCoinData(_datas.get<DecodeJson>(3), _datas.get<DecodeJson>(1));
      }
    }));
    for (int _i = 0; _i < m_navBar.buttons.Length; ++_i) {
      int _index = _i;
      m_navBar.buttons[_index].target.onClick.AddListener(() => {
        // On the first tap flag is -1, so there is no earlier marker to hide.
        if (m_navBar.flag != -1) {
          m_navBar.buttons[m_navBar.flag].flag.SetActive(false);
        }
        m_navBar.buttons[_index].flag.SetActive(true);
        m_navBar.flag = _index;
      });
    }
    m_look.onClick.AddListener(() => {
      MainInit.PushCanvas("CashLook", "提现记录");
    });
    m_submit.onClick.AddListener(SubmitCash);
  }
  private void Update() {
    // Recomputes the cell width only when Screen.width changes. Because width starts at 0, the
    // first Update always runs this. For example, a rect 1000 wide with constraintCount 4 gives
    // (1000-240)/4 = 190.
    if (m_navBar.width != Screen.width) {
      float _cellWidth = (m_navBar.navGuid.GetComponent<RectTransform>().rect.width - 240) / m_navBar.navGuid.constraintCount;
      m_navBar.width = Screen.width;
      m_navBar.navGuid.cellSize = new Vector2(_cellWidth, m_navBar.navGuid.cellSize.y);
    }
  }
  private void DoCash(float __money) {
    JsonData _jsonData = GetCashSetAddJsonData(__money);
    MainInit.LockLoading();
    StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"), MainInit.BuildPostData(_jsonData), delegate (UnityEngine.Networking.UnityWebRequest __request) {
      MainInit.UnlockLoading();
      DecodeJson _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (_json != null) {
        MainInit.Alert("提交完成，请等待审核");
        MainInit.ReloadCanvas();
      }
    }));
  }
  private void SubmitCash() {
    if (!MainInit.IsLoading()) {
      float _money = GetMoney(m_navBar.flag);
      int _mvpCount = GetMvpCount(m_navBar.flag);
      bool _period = false;
      // Expects vipDate as eight digits yyyyMMdd, split 4-2-2 into a dashed date. _period becomes
      // true once at least 7 days have passed since that date. Any other length leaves it false.
      if (m_navBar.vipDate.Length == 8) {
        _period = (DateTime.Now - DateTime.Parse(m_navBar.vipDate.Substring(0, 4) + "-" + m_navBar.vipDate.Substring(4, 2) + "-" + m_navBar.vipDate.Substring(6, 2))).TotalDays >= 7;
      }
      // The checks run in this order, and the user sees only the first one that fails.
      if (m_navBar.cashCount > 0) {
        MainInit.Alert("24小时内最多提现1次");
        return;
      }
      if (_money == 0) {
        MainInit.Alert("请选择提现金额");
        return;
      }
      // Example: a remain of 25 with tier 1 (30) gives -5, so the withdrawal is blocked.
      if (m_navBar.remain - _money < 0) {
        MainInit.Alert("您的金币不足");
        return;
      }
      if (!m_navBar.isNextDay) {
        MainInit.Alert("新注册用户须隔天才能提现");
        return;
      }
      if (m_navBar.flag == 0 && m_navBar.buttons[m_navBar.flag].count <= 0) {
        MainInit.Alert("您已经参与过该新人单次福利了");
        return;
      }
      // Tiers above 0 need VIP. Dismissing this alert switches the main navigation to entry 3.
      if (m_navBar.flag > 0 && m_navBar.isVip == false) {
        MainInit.Alert("城主专享提现需要开通城主", delegate {
          MainInit.SwitchTo(3);
        });
        return;
      }
      // Tiers above 0 also need _period. Without it, a notice text is shown and submission stops.
      if (m_navBar.flag > 0 && _period == false) {
        MainInit.Alert("平台正在调试金币提现接口，七个工作日后可恢复正常提现");
        return;
      }
      // Example: tier 2 needs 5. mvpCount comes from the _sum_id of the subordinate query.
      if (m_navBar.flag > 0 && m_navBar.mvpCount < _mvpCount) {
        MainInit.Alert("城主代理专享提现需要至少" + _mvpCount + "名下级城主", delegate {
          MainInit.SwitchTo(1);
        });
        return;
      }
      // Applies to every tier, so a tier with no remaining uses, or none loaded, is refused here.
      if (m_navBar.buttons[m_navBar.flag].count <= 0) {
        MainInit.Alert("请增加下级城主继续提现", delegate {
          MainInit.SwitchTo(1);
        });
        return;
      }
      if (m_navBar.isWechat == false) {
        MainInit.Alert("使用非微信账户无法提现");
        return;
      }
      MainInit.MessageShow("是否确定提现" + _money + "元？", delegate {
        DoCash(_money);
        MainInit.MessageHide();
      });
    }
  }
  private void SetTitle(float __remain) {
    m_navBar.remain = __remain;
    // Formats the balance with two decimals and group separators in the current culture, inside
    // rich-text size and colour tags.
    m_title.text = "您的金币：<size=70><color=#FF0000FF>" + string.Format("{0:N2}", __remain) + "</color></size>";
  }
  private void AnalysisCashSetCase(DecodeJson __data1) {
    DecodeJson _list1 = __data1.get<DecodeJson>("list");
    // count_id counts this user's records in state A or B with ids 1–4 created in the last 86400
    // seconds. Any value above 0 blocks SubmitCash.
    m_navBar.cashCount = _list1.get<int>("count_id");
  }
  private void AnalysisMineData(DecodeJson __data, DecodeJson __userData) {
    DecodeJson _list = __data.get<DecodeJson>("list");
    DecodeJson _userList = __userData.get<DecodeJson>("list");
    // An empty list leaves the defaults in place, so isNextDay stays false and SubmitCash stops at
    // that check.
    if (_list.getCount() > 0) {
      DecodeJson _self = _userList.get<DecodeJson>(0);
      DecodeJson _guid = _list.get<DecodeJson>(0);
      DecodeJson _config = _guid.get<DecodeJson>("_g");
      // Uses the invariant culture so that '.' is the decimal separator whatever the device
      // locale.
      SetTitle(float.Parse(_guid.get<string>("money"), CultureInfo.InvariantCulture));
      m_navBar.isVip = _guid.get<string>("is_vip") == "Y";
      // True whenever login_date differs from today's yyyyMMdd.
      m_navBar.isNextDay = DateTime.Now.ToString("yyyyMMdd") != _guid.get<string>("login_date");
      m_navBar.isWechat = _config.get<string>("type").Contains("weixin");
      m_navBar.zfbEn = !_config.get<string>("zfb_userid").Equals("");
      m_navBar.level = int.Parse(_guid.get<string>("vip_level"));
      m_navBar.mvpCount = int.Parse(_self.get<string>("_sum_id"));
      m_navBar.vipDate = _guid.get<string>("vip_date");
      // Only VIP users see the per-tier detail objects and m_detail.
      if (m_navBar.isVip) {
        foreach (ButtonsStr _buttons in m_navBar.buttons) {
          _buttons.detail.SetActive(true);
        }
        m_detail.gameObject.SetActive(true);
      }
    }
  }
  private void AnalysisCashCoinData(DecodeJson __data1, DecodeJson __data2) {
    // The file text is parsed as a JSON array of per-tier limits. If it does not parse, no counts
    // are set and every tier stays at 0.
    DecodeJson _list1 = DecodeJson.begin(__data1.get<string>("text"));
    DecodeJson _list2 = __data2.get<DecodeJson>("list");
    if (_list1 != null) {
      for (int _i = 0; _i < _list1.getCount(); ++_i) {
        // Example: tier 1 looks up "count_id_30". A limit of 5 with 2 used leaves a count of 3.
        int _max = int.Parse(_list1.get<string>(_i));
        int _cost = _list2.get<int>("count_id_" + GetMoney(_i));
        m_navBar.buttons[_i].count = _max - _cost;
      }
    }
  }
  /// <summary>
  /// Asks for a single row (page 0, count 1) for the current user's guid.
  /// </summary>
  private JsonData GetMineJsonData(bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["page"] = 0;
    _jsonData["count"] = 1;
    _jsonData["admin"] = true;
    _jsonData["where"] = new JsonData();
    _jsonData["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    if (__mix) {
      return new JsonData {
        ["server"] = "game_userListGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  private JsonData GetMineEditJsonData(string __zfbUserId, bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "guid";
    _jsonData["where"] = new JsonData();
    _jsonData["where"]["id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    _jsonData["dat"] = new JsonData();
    _jsonData["dat"]["zfb_userid"] = __zfbUserId;
    if (__mix) {
      return new JsonData {
        ["server"] = "game_userEdit",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  /// <summary>
  /// The record id comes from GetSetID, so tier 0 posts id 1 and every other tier posts id 3.
  /// </summary>
  private JsonData GetCashSetAddJsonData(float __cost, bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "temp_cashset";
    _jsonData["id"] = GetSetID(m_navBar.flag);
    _jsonData["dat"] = new JsonData();
    _jsonData["dat"]["paytype"] = "A";
    _jsonData["dat"]["cost"] = __cost;
    if (__mix) {
      return new JsonData {
        ["server"] = "game_masterShopNoteAdd",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  /// <summary>
  /// Selects a _sum_id over the rows whose parent is the current user. AnalysisMineData reads it
  /// from the first row as mvpCount.
  /// </summary>
  private JsonData GetUserCountJsonData(bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["where"] = new JsonData();
    _jsonData["where"]["parent_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    _jsonData["page"] = 0;
    _jsonData["select"] = new JsonData();
    _jsonData["select"]["guid_id"] = MainInit.BuildSelect(2, "_sum_id");
    if (__mix) {
      return new JsonData {
        ["server"] = "game_userListGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  private JsonData GetCashSetCase1JsonData(bool __mix = false) {
    // Takes the seconds from 1970-01-01 08:00 to DateTime.Now and subtracts 86400, so the
    // create_time filter keeps only the last 24 hours.
    DateTime _utc = new DateTime(1970, 1, 1, 8, 0, 0);
    int _524 = Convert.ToInt32((DateTime.Now - _utc).TotalSeconds) - 86400;
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "temp_cashset";
    _jsonData["wheres"] = new JsonData();
    JsonData _json = new JsonData();
    _json["note"] = new JsonData();
    _json["note"]["n"] = "?";
    _json["note"]["w"] = new JsonData();
    _json["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    _json["note"]["w"]["o_state"] = MainInit.BuildWhere(3, "[\"A\", \"B\"]");
    _json["note"]["w"]["temp_cashset_id"] = MainInit.BuildWhere(3, "[1,2,3,4]");
    _json["note"]["w"]["create_time"] = MainInit.BuildWhere(5, ">" + _524);
    _jsonData["wheres"].Add(_json);
    _jsonData["caladdine"] = new JsonData();
    _jsonData["caladdine"]["id"] = "count_id";
    if (__mix) {
      return new JsonData {
        ["server"] = "game_masterShopNoteFastGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  /// <summary>
  /// Has no time bound and groups by cost over ids 1 and 3. This gives all-time counts per amount,
  /// read as count_id_&lt;amount&gt;.
  /// </summary>
  private JsonData GetCashSetCase2JsonData(bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "temp_cashset";
    _jsonData["wheres"] = new JsonData();
    JsonData _json = new JsonData();
    _json["note"] = new JsonData();
    _json["note"]["n"] = "?";
    _json["note"]["w"] = new JsonData();
    _json["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    _json["note"]["w"]["o_state"] = MainInit.BuildWhere(3, "[\"A\", \"B\"]");
    _json["note"]["w"]["temp_cashset_id"] = MainInit.BuildWhere(3, "[1,3]");
    _jsonData["wheres"].Add(_json);
    _jsonData["calsgroup"] = "cost";
    _jsonData["caladdine"] = new JsonData();
    _jsonData["caladdine"]["id"] = "count_id";
    if (__mix) {
      return new JsonData {
        ["server"] = "game_masterShopNoteFastGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  private JsonData GetCashCoinJsonData(bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["path"] = "../" + MainInit.GetWebTempFile("coin_max_value.chao");
    if (__mix) {
      return new JsonData {
        ["server"] = "game_fileGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  /// <summary>
  /// The tier amounts. The default of 0 covers flag -1, meaning no selection.
  /// </summary>
  private float GetMoney(int __index) {
    switch (__index) {
    case 0:
      return 0.3f;
    case 1:
      return 30.0f;
    case 2:
      return 50.0f;
    case 3:
      return 150.0f;
    case 4:
      return 200f;
    default:
      return 0;
    }
  }
  /// <summary>
  /// Tier 0 maps to id 1 and every other index to id 3, matching the ids in the Case2 query.
  /// </summary>
  private int GetSetID(int __index) {
    if (__index == 0) {
      return 1;
    }
    return 3;
  }
  /// <summary>
  /// Required subordinate counts. Tier 0 and no selection need none.
  /// </summary>
  private int GetMvpCount(int __index) {
    switch (__index) {
    case 1:
      return 3;
    case 2:
      return 5;
    case 3:
      return 8;
    case 4:
      return 10;
    default:
      return 0;
    }
  }
}
