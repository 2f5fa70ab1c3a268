#if !NETFX_CORE

using UnityEngine;

namespace DevOps.ConditionalComponents
{
	public abstract class DisableAbstract : MonoBehaviour
	{
		[SerializeField]
		protected bool forceDestroy = false;

		protected void DisableOrDestroy()
		{
			if (forceDestroy)
				Destroy(gameObject);
			else
				gameObject.SetActive(false);
		}
	}
}

#endif
