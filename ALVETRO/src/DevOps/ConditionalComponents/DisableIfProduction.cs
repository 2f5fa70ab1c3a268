#if !NETFX_CORE

using UnityEngine;

namespace DevOps.ConditionalComponents
{
	public class DisableIfProduction : DisableAbstract
	{
		void Awake()
		{
#if !DEVELOPEMENT
			DisableOrDestroy();
#endif
		}
	}
}

#endif
