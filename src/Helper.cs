/*
 * Once the object starts, waits until the end of that frame, then calls AutoHeight on the assigned
 * ToolsEx once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Helper : MonoBehaviour {

    public ToolsEx m_tools;

    void Start () {
        StartCoroutine(Resize());
    }

    void Update () {
		
	}

    IEnumerator Resize()
    {
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
    }
}
