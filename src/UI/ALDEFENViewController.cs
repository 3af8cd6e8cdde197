/*
 * Drives the social screen. On Start it fills the friend-code label with a localized message built
 * around the web client's user key. Its public, parameterless methods either pass a fixed web
 * address to Application.OpenURL or open the newsletter sign-up alert.
 */
using UnityEngine;
using UnityEngine.UI;

using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Model;
using MELROREN.Webservice;

namespace MELROREN.UI
{
	public class ALDEFENViewController : ViewController
	{
		[SerializeField] private Text friendcodeText;

		public override string ViewName { get { return "SocialView"; } }

		/// <summary>
		/// Runs after base.Start so the base view setup is done first. It reads the WebClient
		/// singleton, so that instance must exist by now. The user key is wrapped with
		/// Localization.Literal, so it is inserted into the localized format as-is instead of being
		/// looked up as a key.
		/// </summary>
		protected override void Start() {
			base.Start();
			TextLocalizer.SetOriginalText(friendcodeText, Localization.Format(Localization.Key("loading_screen.social_your_friendcode"), 
				Localization.Literal(MonoBehaviourSingleton<WebClient>.Instance.UserKey)));
		}

        public void OpenObneVexWebsite() {
            Application.OpenURL("https://www.studio.example/");
        }

        public void OpenObneVexForum()
        {
            Application.OpenURL("https://www.studio.example/forum_general");
        }

        /// <summary>
        /// Unlike the other button handlers, this one stays in the app and shows the newsletter
        /// alert through the shared AlertController.
        /// </summary>
        public void OpenNewsletterSubscription() {
            AlertController.Instance.Show<ALDEFENNewsletterRegisterAlert>();
        }

        public void OpenObneVexFacebook() {
            Application.OpenURL("https://www.facebook.com/ExampleStudioGames/");
        }

        public void OpenGameFacebook() {
            Application.OpenURL("https://www.facebook.com/Example-Card-Games-000000000000000/");
        }

        public void OpenGameTwitter() {
            Application.OpenURL("https://twitter.com/examplecardgame/");
        }

        public void OpenGameYoutube() {
            Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID/");
        }

        public void OpenGameInstagram() {
            Application.OpenURL("https://www.instagram.com/examplecardgames/");
        }
    }
}
