/*
 * Runs a top bar with a title and a back history. Push saves the current title, menu visibility
 * and a back coroutine on three stacks; Pop restores them newest first and runs the coroutine with
 * the given object. Clean empties all three.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopNavigation : MonoBehaviour {

	public GameObject m_target;
	public Text m_title;
	public Button m_back;

	public GameObject m_topMenu;
	
	Stack<string> m_titles			= new Stack<string>();
	Stack<bool> m_menus				= new Stack<bool>();
	Stack<System.Func<GameObject,IEnumerator>> m_backActions	= new Stack<System.Func<GameObject,IEnumerator>>();

	void Start () {
		m_back.onClick.AddListener(MainInit.GoBack);
	}
	
	void Update () {
	}

	public void Show(string __title) {
		m_title.text			= __title;
		m_target.SetActive(true);
	}

	public void Hide() {
		// The title clears now, but the bar deactivates only at frame end.
		if (m_target.activeSelf == true) {
			m_title.text		= "";
			StartCoroutine(HideNext());
		}
	}

	/// <summary>
	/// The default false shows the menu; true hides it.
	/// </summary>
	public void HideMenu(bool __en = false) {
		m_topMenu.SetActive(!__en);
	}

	public void Push(System.Func<GameObject,IEnumerator> __action) {

		m_backActions.Push(__action);
		m_titles.Push(m_title.text);
		m_menus.Push(m_topMenu.activeSelf);
		// The menu is forced visible after its previous state is saved.
		m_topMenu.SetActive(true);
	}

	public void Pop(GameObject __obj) {
		if (m_backActions.Count > 0) {
			System.Func<GameObject,IEnumerator> act		= m_backActions.Pop();
			// A null action is skipped, but title and menu are still restored.
			if (act != null) {
				StartCoroutine(act(__obj));
			}
		}
		if (m_titles.Count > 0) {
			m_title.text		= m_titles.Pop();
		}
		if (m_menus.Count > 0) {
			m_topMenu.SetActive(m_menus.Pop());
		}
	}

	public void Clean() {
		m_backActions?.Clear();
		m_titles?.Clear();
		m_menus?.Clear();
	}

	IEnumerator HideNext() {
		yield return new WaitForEndOfFrame();
		m_target.SetActive(false);
	}
}
