/*
 * Runs a bottom tab bar. Start wires each menu button to SwitchTo and, after a half-second delay,
 * selects entry 2. SwitchTo turns the previous entry's icon Off and the new one On, and remembers
 * the choice in m_preIndex. It then shows the map only for entry 2 and asks MainInit to load that
 * entry's canvas by its modName.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BottomNavigation : MonoBehaviour {
  [Serializable]
  public struct GuideMenuStr {
    public RawImage image;
    public Text value;
    public Button button;
    public string modName;
  }
  public GameObject m_target;
  public GuideMenuStr[] m_guideMenus;
  /// <summary>
  /// Starts at -1 for "nothing selected", so the first SwitchTo has no previous entry to turn Off.
  /// </summary>
  private int m_preIndex;
  private void Awake() {
    m_preIndex = -1;
  }
  private void Start() {
    StartCoroutine(FirstIn());
    for (int i = 0; i < m_guideMenus.Length; ++i) {
      // Copies the loop index so that each listener captures its own value. Capturing i would make
      // every button pass the final loop value.
      int _index = i;
      m_guideMenus[i].button.onClick.AddListener(() => SwitchTo(_index));
    }
  }
  private void Update() {
  }
  public void SwitchTo(int __index) {
    // The valid range is fixed at 0..4, whatever the array length. Choosing the entry that is
    // already selected does nothing, so its canvas is not reloaded.
    if (__index >= 0 && __index < 5 && __index != m_preIndex) {
      if (m_preIndex != -1) {
        ChangeGuidHouseMenu(m_preIndex, "Off");
      }
      ChangeGuidHouseMenu(__index, "On");
      m_preIndex = __index;
      MainInit.SetMapActive(__index == 2);
      MainInit.LoadCanvas(m_guideMenus[__index].modName);
    }
  }
  public void Show() {
    m_target.SetActive(true);
  }
  public void Hide() {
    m_target.SetActive(false);
  }
  private IEnumerator FirstIn() {
    yield return new WaitForSeconds(0.5f);
    SwitchTo(2);
  }
  private void ChangeGuidHouseMenu(int __index, string __type) {
    int _code = __index + 1;
    // Builds the texture path from the one-based code and the state. For example, index 1 turned
    // On loads "GuideHouse/2On".
    string _fileName = "GuideHouse/" + _code.ToString() + __type;
    m_guideMenus[__index].image.texture = Resources.Load<Texture>(_fileName);
    // Entry 2 only swaps its texture. Its text and image colours stay as they are.
    if (__index != 2) {
      m_guideMenus[__index].value.color = __type == "Off" ? new Color(0.5f, 0.5f, 0.5f, 1) : MainInit.GetMainColor();
      m_guideMenus[__index].image.color = __type == "Off" ? new Color(0.5f, 0.5f, 0.5f, 1) : MainInit.GetMainColor();
    }
  }
}
