#if !NETFX_CORE

using UnityEngine;

namespace DevOps.ConditionalComponents
{
	public class DisableInUnityPlayer : DisableAbstract
	{
		void Awake()
		{
#if !UNITY_EDITOR
			DisableOrDestroy();
#endif
		}
	}
}

#endif
