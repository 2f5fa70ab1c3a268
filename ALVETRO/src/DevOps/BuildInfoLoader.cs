#if !NETFX_CORE

using System;
using UnityEngine;
using UnityEngine.UI;

namespace DevOps
{
	[RequireComponent(typeof(Text))]
	public class BuildInfoLoader : MonoBehaviour
	{
		const string infoFileName = @"onscreen_build_info";


		void OnEnable()
		{
			try
			{
				GetComponent<Text>().text = Resources.Load<TextAsset>(infoFileName).text.Trim();
			}
			catch
			{
				GetComponent<Text>().text = "Error: loading build info file has failed.";
			}
		}
	}
}

#endif
