/*
 * Displays one referral row, with its name, VIP-child count, cost sum and head image, as filled in
 * by Vip.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;

public class VipItem : MonoBehaviour
{
	public Text m_name;
	public Text m_count;
	public Text m_money;
	public RawImage m_head;

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}

	public void SetName(string __name)
	{
		// Passes the name through FixString with a limit of 8 before showing it.
		m_name.text = MainInit.FixString(__name, 8);
	}
	public void SetCount(string __count)
	{
		m_count.text = __count;
	}
	public void SetMoney(float __money)
	{
		// Two decimals with group separators in the current culture, e.g. 1234.5 becomes
		// "1,234.50" under an English culture.
		m_money.text = String.Format("{0:N2}", __money);
	}
	public void SetPic(string __guidID)
	{
		// Loads the image stored under the guid's web data folder and applies it when the download
		// completes.
		StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), delegate (Texture __texture)
		{
			m_head.texture = __texture;
		}, 3600));
	}
}
