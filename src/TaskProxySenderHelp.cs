/*
 * Calls the height tool once, after the end of the first frame, so it runs after that frame's
 * layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

public class TaskProxySenderHelp : MonoBehaviour
{
    public ToolsEx m_tools;


    private void Start()
    {
        StartCoroutine(Resize());
    }


    private void Update()
    {
    }


    private IEnumerator Resize()
    {
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
    }


}
