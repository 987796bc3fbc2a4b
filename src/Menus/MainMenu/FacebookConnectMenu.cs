/*
 * Menu with a single connect button that starts a Facebook login through the injected
 * FacebookLogin helper.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using UniRx;
using UniRx.Triggers;
using Zenject;

namespace Menus.MainMenu
{
    public class FacebookConnectMenu : SimpleMenu<FacebookConnectMenu>
    {
        [SerializeField]
        private Button connectButton = default;

        private FacebookLogin facebookLogin;

        /// <summary>
        /// TryConnect uses the helper stored here, so injection must have run before the button is
        /// pressed.
        /// </summary>
        [Inject]
        public void Constructor(FacebookLogin facebookLogin)
        {
            this.facebookLogin = facebookLogin;
        }

        void Start()
        {
            connectButton.onClick.AddListener(TryConnect);
        }

        void TryConnect()
        {
            facebookLogin.DoLogin();
        }
    }
}
