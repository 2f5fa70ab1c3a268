#if !NETFX_CORE

using UnityEngine;

namespace DevOps.ConditionalComponents
{
	public class DisableOnAwake : DisableAbstract
	{
		void Awake()
		{
			DisableOrDestroy();
		}
	}
}

#endif
