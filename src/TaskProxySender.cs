/*
 * Opens the proxy sending screen from one of several buttons, each button's index picking the type
 * code given to the new screen. When that screen closes, this object sets its own flush mark. If
 * the closed screen's flush mark is set, this canvas is reloaded and the mark is set on the
 * reloaded instance too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using UnityEngine.SceneManagement;
using ZXing;
using ZXing.QrCode;

public class TaskProxySender : MonoBehaviour
{
    public Button[] m_submits;
    private bool m_flushMark;


    private void Awake()
    {
        m_flushMark = false;
    }


    private void Start()
    {
        for(int i=0;i<m_submits.Length;i++)
        {
            // Copy of i so each listener keeps its own index instead of the loop's final value.
            int _index = i;
            m_submits[_index].onClick.AddListener(() => {
                MainInit.PushCanvas(
                    "TaskProxySenderMain", "代发红包",
                    new System.Func<GameObject, IEnumerator>(TaskProxySenderMainBack)
                ).GetComponent<TaskProxySenderMain>().SetType(GetType(_index));
            });
        }
    }


    private void Update()
    {
    }


    public bool GetFlushMark()
    {
        return m_flushMark;
    }


    public IEnumerator TaskProxySenderMainBack(GameObject __obj)
    {
        m_flushMark = true;
        if (__obj.GetComponent<TaskProxySenderMain>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas().GetComponent<TaskProxySender>().m_flushMark = true;
        }
    }


    private string GetType(int __index)
    {
        // Indexes 0, 1 and 2 map to A, B and C; any other index falls back to A.
        switch(__index)
        {
            case 0: return "A";
            case 1: return "B";
            case 2: return "C";
            default: return "A";
        }
    }


}
