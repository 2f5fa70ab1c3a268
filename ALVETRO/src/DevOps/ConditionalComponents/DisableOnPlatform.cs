#if !NETFX_CORE

using UnityEngine;

namespace DevOps.ConditionalComponents
{
	public class DisableOnPlatform : DisableAbstract
	{
		[SerializeField]
		RuntimePlatform[] platforms;


		void Awake()
		{
			foreach (RuntimePlatform platform in platforms)
			{
				if (platform == Application.platform)
					DisableOrDestroy();
			}
		}
	}
}

#endif
