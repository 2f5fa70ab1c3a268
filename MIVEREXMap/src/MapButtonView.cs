/*
 * Sends the button's click to the callback given to Init; before Init, or with a null callback, a
 * click does nothing.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Map
{
	public class MapButtonView : MonoBehaviour
	{
		[SerializeField]
		private AlvetroButton mainButton;

		private void Awake()
		{
			mainButton.OnClick.AddVoidListener(OnClick);
		}

		private void OnDestroy()
		{
			mainButton.OnClick.Clear();
		}

		public void Init(System.Action onClick)
		{
			_onClickCallback = onClick;
		}

		private void OnClick()
		{
			_onClickCallback?.Invoke();
		}

		private System.Action _onClickCallback;
	}
}
