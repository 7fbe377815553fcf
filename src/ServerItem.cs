/*
 * Fills one entry of the service list: ServerList creates it, passes one record through the
 * setters and hands over a callback that re-measures the surrounding layout. The image grid is
 * sized from its width and column count when pictures are added and again whenever the screen
 * width changes. Each resize ends with the WillResize coroutine, which calls that callback after
 * the frame's layout. Pictures arrive asynchronously through HttpLoad and are written into their
 * RawImage on arrival. Tapping the entry opens the detail canvas for the stored id.
 */
using LitJson;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ServerItem
  : MonoBehaviour
{
  public ToolsEx m_tools;
  public RawImage m_pic;
  public Text m_name;
  public Text m_count;
  public Text m_timer;
  public Text m_title;
  public Text m_detail;
  public Button m_button;
  public GameObject m_top;
  public ServerItem.ImageStr m_images;
  private Action m_resize;
  private string m_id;

  /// <summary>
  /// Zeroing the cached width forces Update to size the grid on the first frame.
  /// </summary>
  private void Awake()
  {
    this.m_images.width = 0.0f;
  }

  private void Start()
  {
    this.m_button.onClick.AddListener((UnityAction) (() =>
    {
      GameObject gameObject = MainInit.PushCanvas("ServerBox", "服务详情");
      gameObject.GetComponent<ServerBox>().SetId(this.m_id);
    }));
  }

  private void Update()
  {
    // Runs only when the screen width differs from the last width handled, so each change of width
    // lays the grid out once.
    if ((double) this.m_images.width == (double) Screen.width)
      return;
    RectTransform component = ((Component) this.m_images.grid).GetComponent<RectTransform>();
    this.m_images.width = (float) Screen.width;
    Rect rect = component.rect;
    // Cell side is (grid width − 100) / columns, and each row adds cell + 50 of height; e.g. width
    // 700, 3 columns and 7 children give cell 200, 3 rows and height 750.
    float num1 = (float) (((double) rect.width - 100.0) / (double) this.m_images.grid.constraintCount);
    this.m_images.grid.cellSize = new Vector2(num1, num1);
    int num2 = (int) Math.Ceiling((double) ((float) ((Transform) component).childCount * 1f / (float) this.m_images.grid.constraintCount));
    double num3 = (double) ((float) (((double) num1 + 50.0) * (double) num2));
    component.sizeDelta = new Vector2(component.sizeDelta.x, (float) num3);
    this.m_tools.AutoHeight();
    this.StartCoroutine(this.WillResize());
  }

  public void SetName(string __name)
  {
    this.m_name.text = MainInit.FixString(__name, 12);
  }

  public void SetTimer(string __createTime)
  {
    // The string holds whole seconds; appending seven zeros turns them into 100 ns ticks, added to
    // 1970-01-01 08:00, a fixed eight-hour shift of the Unix epoch.
    DateTime dateTime = new DateTime(1970, 1, 1, 8, 0, 0);
    DateTime time = dateTime.Add(new TimeSpan(long.Parse(__createTime + "0000000")));
    ((Text) this.m_timer).text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", (object) time);
    int num1 = Convert.ToInt32((DateTime.Now - time).TotalSeconds);
    // Age in seconds becomes floor(ln(age/1000 + 1) × 1000): 1000 s gives 693. Negative results
    // clamp to 0, and past 147500 s (about 5000) the text is capped at 5000+.
    double num2 = Math.Floor(Math.Log((double) ((float) num1 / 1000f + 1f)) * 1000.0);
    if (num2 < 0.0)
      num2 = 0.0;
    ((Text) this.m_count).text = num1 > 147500 ? "5000+" : num2.ToString();
  }

  public void SetTitleAndDetail(string __title, string __detail)
  {
    ((Text) this.m_title).text = MainInit.FixString(__title, 15);
    ((Text) this.m_detail).text = MainInit.FixString(__detail, 60);
  }

  public void SetId(string __id) => this.m_id = __id;

  public void SetTop(bool __show) => this.m_top.SetActive(__show);

  public void SetPic(string __guidID) => this.StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), (Action<Texture>) (__texture =>
  {
    ((RawImage) this.m_pic).texture = __texture;
  }), 3600));

  public void SetImages(string __id, DecodeJson __images)
  {
    RectTransform component = ((Component) this.m_images.grid).GetComponent<RectTransform>();
    for (int i = 0; i < __images.getCount(); ++i)
    {
      GameObject self = new GameObject();
      ((Transform) self.AddComponent<RectTransform>()).SetParent((Transform) component, false);
      RawImage _img = self.AddComponent<RawImage>();
      // Each picture gets its own RawImage child; _img is captured per iteration so every download
      // lands on its own image.
      this.StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_server/" + __id + "/detail/c/" + __images.get<string>(i)), (Action<Texture>) (__texture =>
      {
        ((RawImage) _img).texture = __texture;
      }), 3600));
    }
    Rect rect = component.rect;
    // Same sizing as Update but with 40 and 20 margins, and the row count comes from the JSON
    // count rather than childCount.
    float num1 = (float) (((double) rect.width - 40.0) / (double) this.m_images.grid.constraintCount);
    this.m_images.grid.cellSize = new Vector2(num1, num1);
    int num2 = (int) Math.Ceiling((double) ((float) __images.getCount() * 1f / (float) this.m_images.grid.constraintCount));
    double num3 = (double) ((float) (((double) num1 + 20.0) * (double) num2));
    component.sizeDelta = new Vector2(component.sizeDelta.x, (float) num3);
    this.m_tools.AutoHeight();
    this.StartCoroutine(this.WillResize());
  }

  public void SetResize(Action __action) => this.m_resize = __action;

  /// <summary>
  /// Waiting for end of frame lets the new sizes take effect before the owner re-measures; with no
  /// callback set, nothing happens.
  /// </summary>
  private IEnumerator WillResize()
  {
    yield return new WaitForEndOfFrame();
    this.m_resize?.Invoke();
  }

  [Serializable]
  public struct ImageStr
  {
    /// <summary>
    /// width caches the last Screen.width seen by Update.
    /// </summary>
    public GridLayoutGroup grid;
    [HideInInspector]
    public float width;
  }
}
