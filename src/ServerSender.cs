/*
 * Drives the form for publishing a service. On start, one batched game_mixPost fetches the user's
 * task-coin balance and two price rows, which set the shown total and the pinning surcharge.
 * Gallery images, limited by the upload grid's column count, are added as ImageUploadItem children
 * of that grid. Submitting checks balance, title, content and the agreement tick, then asks for
 * confirmation. It then sends one batched post: an upload-control entry, a named file part for
 * each image, and the service note priced by the base or pinned row.
 */
using LitJson;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.Globalization;

public class ServerSender
  : MonoBehaviour
{
  public ToolsEx m_tools;
  public Text m_sumCost;
  public Button m_submit;
  public ServerSender.TopSelStr m_topSel;
  public Dropdown m_aType;
  public ServerSender.AgreeSelStr m_agreeSel;
  public ServerSender.UploadBarStr m_upload;
  public InputField m_title;
  public InputField m_detail;
  /// <summary>
  /// m_money is the balance set by AnalysisMineData, and m_cost the selected total set by
  /// SetSumCost; both stay 0 until the startup reply is parsed.
  /// </summary>
  private float m_money;
  private float m_cost;

  private void Awake()
  {
    this.m_topSel.tick = false;
    this.m_agreeSel.tick = false;
    this.m_upload.width = 0.0f;
    this.m_money = 0.0f;
    this.m_cost = 0.0f;
  }

  private void Start()
  {
    JsonData jsonData = new JsonData();
    jsonData["serverDatas"] = new JsonData();
    // The reply's datas array follows this order: index 0 is the user record and index 1 the price
    // rows.
    jsonData["serverDatas"].Add((object) this.GetMineJsonData(true));
    jsonData["serverDatas"].Add((object) this.GetCashierListJsonData(true));
    MainInit.LockLoading();
    this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(jsonData), (Action<UnityWebRequest>) (__request =>
    {
      MainInit.UnlockLoading();
      DecodeJson visibleJson = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (visibleJson == null)
        return;
      DecodeJson decodeJson = visibleJson.get<DecodeJson>("datas");
      this.AnalysisMineData(decodeJson.get<DecodeJson>(0));
      this.AnalysisCashierData(decodeJson.get<DecodeJson>(1));
    })));
    this.m_upload.add.onClick.AddListener((UnityAction) (() =>
    {
      // Free slots before this pick: column count minus current children. With 3 columns and 3
      // children, _count is 0, so the pick still goes ahead but then hides the add button; a
      // negative count ignores the tap.
      int _count = this.m_upload.navGuid.constraintCount - ((Component) this.m_upload.navGuid).transform.childCount;
      if (_count < 0)
        return;
      NativeGallery.GetImageFromGallery((NativeGallery.MediaPickCallback) (__path =>
      {
        // A null path or a null texture ends the pick without adding anything.
        if (__path == null)
          return;
        Texture2D imageAtPath = NativeGallery.LoadImageAtPath(__path, -1, false, true, false);
        if (!((Object) imageAtPath != (Object) null))
          return;
        if (_count == 0)
          ((Component) this.m_upload.add).gameObject.SetActive(false);
        ImageUploadItem uploadItem = Object.Instantiate<GameObject>(Resources.Load<GameObject>("ImageUploadItem"), ((Component) this.m_upload.navGuid).transform).GetComponent<ImageUploadItem>();
        uploadItem.SetImage(imageAtPath);
        // Deletion is routed back through DelImage so the add button reappears.
        uploadItem.SetDel(new System.Action<ImageUploadItem>(this.DelImage));
      }), "选择图片", "image/*", -1);
    }));
    this.m_submit.onClick.AddListener(new UnityAction(this.AddServer));
    ((UnityEvent) this.m_agreeSel.button.onClick).AddListener((UnityAction) (() =>
    {
      Texture2D texture2D;
      // Flips the agreement flag and swaps the tick image; AddServer refuses to submit while the
      // flag is false.
      if (this.m_agreeSel.tick)
      {
        texture2D = Resources.Load<Texture2D>("Tick/untick");
        this.m_agreeSel.tick = false;
      }
      else
      {
        texture2D = Resources.Load<Texture2D>("Tick/tick");
        this.m_agreeSel.tick = true;
      }
      this.m_agreeSel.image.texture = (Texture) texture2D;
    }));
    ((UnityEvent) this.m_agreeSel.look.onClick).AddListener((UnityAction) (() => MainInit.PushCanvas("TaskAddLook", "发布规则")));
  }

  private void Update()
  {
    // Re-sizes only when the screen width has changed; Awake zeroes the cache so the first frame
    // runs it.
    if ((double) this.m_upload.width == (double) Screen.width)
      return;
    RectTransform component = ((Component) this.m_upload.navGuid).GetComponent<RectTransform>();
    // Square cells of (width − 100) / columns, and the grid is one cell tall; e.g. width 500 with
    // 4 columns gives 100 × 100 cells and height 100.
    float num1 = (float) (((double) component.rect.width - 100.0) / (double) this.m_upload.navGuid.constraintCount);
    double num2 = (double) num1;
    component.sizeDelta = new Vector2(component.sizeDelta.x, (float) num2);
    this.m_upload.width = (float) Screen.width;
    this.m_upload.navGuid.cellSize = new Vector2(num1, num1);
    this.StartCoroutine(this.Resize());
  }

  public void PopInput(Transform __input)
  {
    __input.SetParent(MainInit.GetRoot());
  }

  private IEnumerator Resize()
  {
    // After the frame's layout, the upload bar and then the whole form are re-measured.
    yield return new WaitForEndOfFrame();
    this.m_upload.tools.AutoHeight();
    this.m_tools.AutoHeight();
  }

  private void DelImage(ImageUploadItem __item)
  {
    ((Component) this.m_upload.add).gameObject.SetActive(true);
    Object.Destroy((Object) ((Component) __item).gameObject);
  }

  private void AddServer()
  {
    // Checks run in order: request in flight, balance, title, content, agreement. The first
    // failure shows its alert and stops.
    if (MainInit.IsLoading())
      return;
    string _detail = this.m_detail.text;
    string _title = this.m_title.text;
    // Compares the selected total (base or pinned) with the balance; the alert's action opens the
    // recharge canvas.
    if ((double) this.m_cost > (double) this.m_money)
    {
      MainInit.Alert("您当前的任务币不足", (Action) (() => MainInit.PushCanvas("Chongzhi", "任务币充值")));
    }
    else
    {
      if (_title == "")
      {
        MainInit.Alert("服务标题不能为空");
      }
      else
      {
        // Content counts as present when the detail is non-empty or the grid holds other than
        // exactly one child; an empty detail with a single child fails.
        if (!(_detail == "") || ((Component) this.m_upload.navGuid).transform.childCount != 1)
        {
          if (!this.m_agreeSel.tick)
          {
            MainInit.Alert("请阅读并同意发布规则");
            return;
          }
          // Title, detail and category are read before the dialog, so the values sent are those on
          // screen when Submit was tapped.
          string _aType = this.GetATypeValue(this.m_aType.value);
          MainInit.MessageShow("是否确定发布服务信息？", (Action) (() =>
          {
            MainInit.LockLoading();
            JsonData __object = new JsonData();
            __object["serverDatas"] = new JsonData();
            // Sub-requests go in this order: upload control, then one upload entry per image
            // child, then the note. The note must be last because mixIndex reads the last reply.
            __object["serverDatas"].Add((object) this.GetUploadControlJsonData(true));
            int num = 0;
            for (; num < ((Component) this.m_upload.navGuid).transform.childCount; ++num)
            {
              if ((Object) ((Component) ((Component) this.m_upload.navGuid).transform.GetChild(num)).GetComponent<ImageUploadItem>() != (Object) null)
                __object["serverDatas"].Add((object) this.GetUploadAddJsonData("uploadFile" + (object) num, true));
            }
            // Row id 2 when pinning is ticked and 1 otherwise, the same two ids requested by
            // GetCashierListJsonData.
            __object["serverDatas"].Add((object) this.GetServerNoteAddJsonData(this.m_topSel.tick ? 2 : 1, _title, _detail, _aType, true));
            WWWForm postData = MainInit.BuildPostData(__object);
            for (int index = 0; index < ((Component) this.m_upload.navGuid).transform.childCount; ++index)
            {
              ImageUploadItem component = ((Component) ((Component) this.m_upload.navGuid).transform.GetChild(index)).GetComponent<ImageUploadItem>();
              if ((Object) component != (Object) null)
                postData.AddBinaryData("uploadFile" + (object) index, component.GetUploadBytes(), "tmp_name");
            }
            // Index of the note sub-request in the reply's datas array.
            int mixIndex = __object["serverDatas"].Count - 1;
            this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), postData, (Action<UnityWebRequest>) (__request =>
            {
              MainInit.UnlockLoading();
              DecodeJson visibleJson = MainInit.GetVisibleJson(__request.downloadHandler.text);
              if (visibleJson == null)
                return;
              this.AnalysisServerNoteAdd(visibleJson.get<DecodeJson>("datas").get<DecodeJson>(mixIndex));
            })));
            // The confirmation dialog closes as soon as the post starts; the loading lock stays on
            // until the reply.
            MainInit.MessageHide();
          }));
          return;
        }
        MainInit.Alert("服务内容不能为空");
      }
    }
  }

  private void SetSumCost(float __cost)
  {
    // Shows the total with two decimals, e.g. 12.5 as 12.50, and stores it as the amount AddServer
    // checks.
    this.m_sumCost.text = "共计:" + string.Format("{0:N2}", (object) __cost) + "个任务币";
    this.m_cost = __cost;
  }

  private void SetTop(float __cost1, float __cost2)
  {
    // The pinning surcharge is the difference of the two prices; e.g. 10 and 15 give 5.
    float num = __cost2 - __cost1;
    this.m_topSel.value.text = "我要发布置顶服务，额外支付" + (object) num + "个任务币";
    // Each tap flips pinning and switches the total between the base and pinned price.
    this.m_topSel.button.onClick.AddListener((UnityAction) (() =>
    {
      Texture2D texture2D;
      if (this.m_topSel.tick)
      {
        texture2D = Resources.Load<Texture2D>("Tick/untick");
        this.m_topSel.tick = false;
        this.SetSumCost(__cost1);
      }
      else
      {
        texture2D = Resources.Load<Texture2D>("Tick/tick");
        this.m_topSel.tick = true;
        this.SetSumCost(__cost2);
      }
      this.m_topSel.image.texture = (Texture) texture2D;
    }));
  }

  private void AnalysisServerNoteAdd(DecodeJson __data)
  {
    // Reaching here shows the success alert and leaves the page; the reply's contents are not
    // read.
    MainInit.Alert("服务发布成功，等待审核");
    MainInit.GoBack();
  }

  private void AnalysisMineData(DecodeJson __data)
  {
    DecodeJson decodeJson = __data.get<DecodeJson>("list");
    // An empty user list leaves the balance at 0; the invariant culture makes "12.5" parse the
    // same under any device locale.
    if (decodeJson.getCount() <= 0)
      return;
    DecodeJson __data1 = decodeJson.get<DecodeJson>(0);
    this.m_money = float.Parse(__data1.get<string>("money_task"), CultureInfo.InvariantCulture);
  }

  private void AnalysisCashierData(DecodeJson __data)
  {
    DecodeJson decodeJson = __data.get<DecodeJson>("list");
    // Exactly two rows are required; otherwise the total and pinning label are not set. Row 0 is
    // used as the base price and row 1 as the pinned price.
    if (decodeJson.getCount() != 2)
      return;
    DecodeJson __data1 = decodeJson.get<DecodeJson>(0);
    DecodeJson __data2 = decodeJson.get<DecodeJson>(1);
    float cost1 = float.Parse(__data1.get<string>("cost"), CultureInfo.InvariantCulture);
    float cost2 = float.Parse(__data2.get<string>("cost"), CultureInfo.InvariantCulture);
    this.SetSumCost(cost1);
    this.SetTop(cost1, cost2);
  }

  private JsonData GetMineJsonData(bool __mix = false)
  {
    JsonData mineJsonData = new JsonData();
    // Asks for one row: the current user's record, matched by guid_id.
    mineJsonData["page"] = (JsonData) 0;
    mineJsonData["count"] = (JsonData) 1;
    mineJsonData["admin"] = (JsonData) true;
    mineJsonData["where"] = new JsonData();
    mineJsonData["where"]["guid_id"] = MainInit.BuildWhere(1, (object) MainInit.GetMyGuidID());
    if (__mix)
      mineJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_userListGet",
        ["data"] = mineJsonData
      };
    return mineJsonData;
  }

  private JsonData GetCashierListJsonData(bool __mix = false)
  {
    JsonData cashierListJsonData = new JsonData();
    // Asks temp_cashier for the two price rows with ids 1 and 2.
    cashierListJsonData["count"] = (JsonData) 2;
    cashierListJsonData["where"] = new JsonData();
    cashierListJsonData["where"]["id"] = MainInit.BuildWhere(3, (object) "[1,2]");
    cashierListJsonData["dbName"] = (JsonData) "temp_cashier";
    cashierListJsonData["page"] = (JsonData) 0;
    if (__mix)
      cashierListJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_masterShopListGet",
        ["data"] = cashierListJsonData
      };
    return cashierListJsonData;
  }

  private JsonData GetServerNoteAddJsonData(
    int __id,
    string __title,
    string __detail,
    string __aType,
    bool __mix = false)
  {
    JsonData serverNoteAddJsonData = new JsonData();
    // __id selects the price row. Title, detail and category travel in _extra, and the picture
    // path maps detail/ to 001/, the folder named by the upload sub-requests.
    serverNoteAddJsonData["dbName"] = (JsonData) "temp_cashier";
    serverNoteAddJsonData["id"] = (JsonData) __id;
    serverNoteAddJsonData["dat"] = new JsonData();
    serverNoteAddJsonData["dat"]["paytype"] = (JsonData) "A";
    serverNoteAddJsonData["dat"]["_extra"] = new JsonData();
    serverNoteAddJsonData["dat"]["_extra"]["title"] = (JsonData) __title;
    serverNoteAddJsonData["dat"]["_extra"]["detail"] = (JsonData) __detail;
    serverNoteAddJsonData["dat"]["_extra"]["a_type"] = (JsonData) __aType;
    serverNoteAddJsonData["other"] = new JsonData();
    serverNoteAddJsonData["other"]["path"] = (JsonData) "temp_cashier_dat/";
    serverNoteAddJsonData["other"]["dat"] = new JsonData();
    serverNoteAddJsonData["other"]["dat"]["pic"] = new JsonData();
    serverNoteAddJsonData["other"]["dat"]["pic"]["detail/"] = (JsonData) "001/";
    if (__mix)
      serverNoteAddJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_masterShopNoteAdd",
        ["data"] = serverNoteAddJsonData
      };
    return serverNoteAddJsonData;
  }

  private JsonData GetUploadControlJsonData(bool __mix = false)
  {
    JsonData uploadControlJsonData = new JsonData();
    // Names folder 001/ with clean set to true; this entry runs first in the batch, ahead of the
    // uploads.
    uploadControlJsonData["dir"] = (JsonData) "001/";
    uploadControlJsonData["clean"] = (JsonData) true;
    if (__mix)
      uploadControlJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_tempUploadControl",
        ["data"] = uploadControlJsonData
      };
    return uploadControlJsonData;
  }

  private JsonData GetUploadAddJsonData(string __uploadName, bool __mix = false)
  {
    JsonData uploadAddJsonData = new JsonData();
    // uploadFileName must match the name of the binary part added in AddServer, and dir matches
    // the other sub-requests.
    uploadAddJsonData["cache"] = (JsonData) 150;
    uploadAddJsonData["size"] = (JsonData) 800;
    uploadAddJsonData["autoSize"] = (JsonData) "w";
    uploadAddJsonData["maxCount"] = (JsonData) 5;
    uploadAddJsonData["dir"] = (JsonData) "001/";
    uploadAddJsonData["uploadFileName"] = (JsonData) __uploadName;
    if (__mix)
      uploadAddJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_tempUploadAdd",
        ["data"] = uploadAddJsonData
      };
    return uploadAddJsonData;
  }

  private string GetATypeValue(int __value)
  {
    // Maps dropdown value 0–8 to A–I; any other value gives A.
    switch (__value)
    {
      case 0:
        return "A";
      case 1:
        return "B";
      case 2:
        return "C";
      case 3:
        return "D";
      case 4:
        return "E";
      case 5:
        return "F";
      case 6:
        return "G";
      case 7:
        return "H";
      case 8:
        return "I";
      default:
        return "A";
    }
  }

  /// <summary>
  /// Agreement checkbox: image shows the tick state, button flips it, and look opens the rules
  /// canvas.
  /// </summary>
  [Serializable]
  public struct AgreeSelStr
  {
    public RawImage image;
    public Button button;
    public Button look;
    [HideInInspector]
    public bool tick;
  }

  /// <summary>
  /// Pinning checkbox whose value label is set by SetTop.
  /// </summary>
  [Serializable]
  public struct TopSelStr
  {
    public Text value;
    public RawImage image;
    public Button button;
    [HideInInspector]
    public bool tick;
  }

  /// <summary>
  /// Upload grid with its add button and layout tool; width caches the last Screen.width handled by
  /// Update.
  /// </summary>
  [Serializable]
  public struct UploadBarStr
  {
    public GridLayoutGroup navGuid;
    public Button add;
    public ToolsEx tools;
    [HideInInspector]
    public float width;
  }
}
