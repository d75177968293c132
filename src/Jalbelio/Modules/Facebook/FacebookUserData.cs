/*
 * Holds one Facebook user's token, id, names, avatar URL and permissions. When isUserData is true,
 * setting FbId, FirstName or AvatarUrl also writes the value to the player of a UserManager, which
 * the constructor obtains from an EventBus provider event. Name, Permissions and TokenForBusiness
 * are plain storage.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using System.Collections.Generic;
using UnityEngine;


	public class FacebookUserData : MHObject
	{
		public string accessToken;
		
		string name;
		string firstName;

		Dictionary<string, string> permissions;

		string fbId;

		string avatarUrl;

		string tokenForBusiness;

		UserManager	userManager;

		bool isUserData = true;

		public FacebookUserData(bool isUserData){

			this.isUserData = isUserData;

			// userManager stays null until a UserManager provider event reaches this listener, and
			// the forwarding setters dereference it.
			EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager>> (this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager> ev) {
				userManager = ev.instance;
			});
		}

		public string FbId {
			set{
				fbId = value;
				
				if(isUserData){
					userManager.userPlayer.SetFacebookId(fbId);
				}
				
			}
			get{
				return fbId;
			}
		}

		public string Name {
			set {
				name = value;
			}
			get{
				return name;
			}
		}



		public string FirstName {
			set{

				firstName = value;

				if(isUserData){
					userManager.userPlayer.SetFirstName(firstName);
				}

			}
			get{
				return firstName;
			}
		}

		public string AvatarUrl {
			set{

				avatarUrl = value;

				if(isUserData){

					Logger.Info("Set Photo path from FB "+ avatarUrl);
				
					userManager.userPlayer.SetPhotoPath(avatarUrl);
				}
				
			}
			get{
				return avatarUrl;
			}
		}

		public Dictionary<string, string> Permissions {
			set{
				permissions = value;
			}
			get {
				return permissions;
			}
		}

		public string TokenForBusiness {
			set{
				tokenForBusiness = value;
			}
			get {
				return tokenForBusiness;
			}
		}




		/// <summary>
		/// Name reverts to the player's default name; AvatarUrl and FbId go through their setters,
		/// so for user data the player also receives null.
		/// </summary>
		public void Clear(){
			accessToken = null;
			Name = userManager.userPlayer.GetDefaultName();
			AvatarUrl = null;
			FbId = null;
			Permissions = null;
			TokenForBusiness = null;
		}

		public override string ToString ()
		{
			return string.Format ("[FacebookUserData {0} {1} {2}]", fbId, name, accessToken);
		}
		
	}
