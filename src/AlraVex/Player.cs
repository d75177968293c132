/*
 * Models a card-game player and its per-game state, announcing changes on a bus that each player
 * owns. Each Player constructor runs LoadData, which builds the AI helper, managers and
 * PlayerGameData before reading the stored level, so those fields are set before any setter runs.
 * Setters for country, name, picture, level and gender, and PlayerGameData's modifier and stuck
 * flag, publish a PropertyUpdate only when the value changes. Each update carries the old value,
 * the new value and a name string, and listeners use that name to tell updates of the same type
 * apart. PlayerManagers only holds per-player manager references.
 */
using UnityEngine;
using Jalbelio.Base;

namespace AlraVex
{
	public class Player : MHObject {
		protected string _picture;
		protected string _facebookId;
		protected int    _country;
		protected int    _level;
		protected int    _useCount;
		protected bool   _hasAvatar;
		protected Gender _gender;
		
		public bool isLocalPlayer;
		public bool isUsingOpponentBoard;
		public PlayerManagers managers;
		public PlayerGameData gameData;
		public PlayerAILevelHelper aiHelper;
		public bool isLdbPlayer;


		protected string uuid = "TODO";
		protected string _firstName = string.Empty;
		public int defaultPictureAvatarIndex = -1;

		public enum Gender {
			NotSpecified,
			Male,
			Female
		}

		/// <summary>
		/// Created by a field initializer, so it exists before the constructor body runs LoadData,
		/// whose SetLevel may already publish on it.
		/// </summary>
		public Jalbelio.Events.IEventBus myBus = Jalbelio.Events.EventBus.BusFactory();

		public Player(){
			LoadData();
		}

		public Player(string name){
			LoadData();
			// Set directly rather than through SetFirstName, so no "name" update is published.
			_firstName = name;
		}
		public Player(Opponents opponent){
			LoadData();
			_firstName = OpponentsDBHelper.TryToGetFirstName(opponent.Name);
			_country = opponent.Country;
			_facebookId = opponent.FacebookId;
			_useCount = opponent.UseCount;
			_hasAvatar = (opponent.HasAvatar == 1);
			// Any Gender code other than 1 becomes Female, and HasAvatar counts only when it is 1.
			_gender = opponent.Gender == 1 ? Gender.Male : Gender.Female;
			
			if (gameData != null) {
				gameData.SetBundle(opponent.Bundle == 1);
			}
		}

		/// <summary>
		/// Replaces the helper, managers and game data; a fresh PlayerGameData already has modifier
		/// 0, so the reset below publishes nothing.
		/// </summary>
		public void Init(){
			aiHelper = new PlayerAILevelHelper();
			managers = new PlayerManagers ();
			gameData = new PlayerGameData(this);
			if (gameData != null) {
				gameData.SetLevelTemporaryModifier (0);
			}
		}

		private void LoadData(){
			Init();
			LoadLevel();
		}

		public int GetCountry(){
			return _country;
		}

		public void SetCountry(int country){
			if( _country != country ){
				Jalbelio.Events.PrivateChannel.PropertyUpdate<int> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<int>();
				e.oldValue = _country;
				_country = country;
				e.newValue = _country;
				e.name = "country";

				myBus.Publish(e);
			}
		}

		public string GetFirstName(){
			return _firstName;
		}

		public void SetFirstName(string firstName){
			if( _firstName != firstName ){
				Jalbelio.Events.PrivateChannel.PropertyUpdate<string> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<string>();
				e.oldValue = _firstName;
				_firstName = firstName;
				e.newValue = _firstName;
				e.name = "name";
				
				myBus.Publish(e);

				myBus.SetNameForDebug( "Player " + firstName );
			}
		}
		
		public string GetDefaultName(){
			return Language.Get("ANONYMOUS_PLAYER_NAME");
		}
		
		public void SetDefaultName(){
			SetFirstName(GetDefaultName());
		}

		public string GetPhotoPath(){
			return _picture;
		}

		public void SetPhotoPath(string path){
			if( _picture != path ){
				Jalbelio.Events.PrivateChannel.PropertyUpdate<string> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<string>();
				e.oldValue = _picture;
				_picture = path;
				e.newValue = _picture;
				e.name = "avatar";
				
				myBus.Publish(e);
			}
		}
		
		public string GetFacebookId(){
			return _facebookId;
		}

		/// <summary>
		/// Unlike the other setters, this publishes even when the id is unchanged, on the shared
		/// EventBus.Instance, and only for the local player.
		/// </summary>
		public void SetFacebookId(string facebookId){
			_facebookId = facebookId;
			if( isLocalPlayer ){
				Jalbelio.Events.EventBus.Instance.Publish(new PlayerPropertiesChannel.FacebookIdPropertyUpdate(_facebookId));
				Logger.Info("PlayerPropertiesChannel: facebookIdPropertyUpdate - " + _facebookId);
			}
		}

		public bool HasFacebookId(){
			// Null, empty and "0" all count as no id, so an id of "0" returns false.
			return (_facebookId != null && _facebookId.Length > 0 && _facebookId != "0");
		}

		public int GetUseCount(){
			return _useCount;
		}
		
		public void SetUseCount(int use_count){
			_useCount = use_count;
		}

		public bool HasAvatar(){
			return _hasAvatar;
		}
		
		public void SetHasAvatar(bool local_avatar){
			_hasAvatar = local_avatar;
		}

		/// <summary>
		/// Adds the temporary modifier by default: a stored level 10 with modifier -3 returns 7,
		/// while GetLevel(false) returns 10.
		/// </summary>
		public int GetLevel(bool withTemporaryModifier = true){
			if( withTemporaryModifier && gameData != null ){
				return _level + gameData.GetLevelTemporaryModifier();
			}
			return _level;
		}

		/// <summary>
		/// Keeps the sanitized value and compares it with the old one; only on a change does it
		/// publish "level" and, for the local player, save it.
		/// </summary>
		public void SetLevel(int level, bool saveOnDisk = true)
		{
			if (aiHelper == null) {
				throw new UnityException ("aiHelper is null");
			}
			
			int oldValue = _level;
			_level = aiHelper.SanitizeLevel(level);

			if (oldValue != _level) {
				Jalbelio.Events.PrivateChannel.PropertyUpdate<int> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<int>();
				e.oldValue = oldValue;
				e.newValue = _level;
				e.name = "level";
				
				myBus.Publish(e);
	            
				if( isLocalPlayer ){
					SaveLevel();
				}
			}
		}
		
		/// <summary>
		/// Falls back to the helper's default level; isLocalPlayer is still false during
		/// construction, so this load does not write the value back.
		/// </summary>
		private void LoadLevel()
		{
			if (aiHelper == null) {
				throw new UnityException ("aiHelper is null");
			}
			string levelKey = uuid + "_level";
			SetLevel((int) MHPlayerPrefs.GetPref (PrefType.INT, levelKey, aiHelper.GetDefaultLevel () ), false );
		}
		
		private void SaveLevel()
		{
			string levelKey = uuid + "_level";
			MHPlayerPrefs.SetPref (PrefType.INT, levelKey, _level);
		}

		public void SetGender(Gender gender){
			if( _gender != gender ){
				Jalbelio.Events.PrivateChannel.PropertyUpdate<Gender> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<Gender>();
				e.oldValue = _gender;
				_gender = gender;
				e.newValue = _gender;
				e.name = "gender";

				myBus.Publish(e);
			}
		}
		
		public Gender GetGender(){
			return _gender;
		}

		/// <summary>
		/// Removes every listener from this player's private bus, including views subscribed to it.
		/// </summary>
		void OnDestroy(){
			myBus.ClearAllEventListeners();
		}

		public override string ToString(){
			// Throws when gameData is missing, because the score and cards sent are read from it.
			if (gameData == null) {
				throw new UnityException ("gameData is null");
			}
			return "Player " + _firstName + " with country id " + _country + " isLocal " + isLocalPlayer + " has score " + gameData.GetPlayerScore() + " and cards sent " + gameData.CardsSent;
		}
	}

	public class PlayerGameData : MHObject {
		private int _levelTemporaryModifier;
		private bool _stuck;
		private bool _bundle;
		private int _score;

		public int CardsSent {get;set;}
		public int CardsSentFirst {get;set;}
	    public int KingsBonus {get; set;}
	    public Jalbelio.SinglePlayer.BoardTimer boardTimer {get;set;}

		private Player player;
		public SolitaireBoardModel board;

		public PlayerGameData(Player player){
			this.player = player;
		}
		
		public int GetLevelTemporaryModifier(){
			return _levelTemporaryModifier;
		}
		
		/// <summary>
		/// Changing the modifier shifts GetLevel's result but publishes "level_modifier", not
		/// "level".
		/// </summary>
		public void SetLevelTemporaryModifier(int newValue){
			if( _levelTemporaryModifier != newValue ){
				Jalbelio.Events.PrivateChannel.PropertyUpdate<int> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<int>();
				e.oldValue = _levelTemporaryModifier;
				_levelTemporaryModifier = newValue;
				e.newValue = _levelTemporaryModifier;
				e.name = "level_modifier";
				
				player.myBus.Publish(e);
			}
		}

		/// <summary>
		/// Only a change to true also reports UserGotStuck on the board's end-game bus, so board
		/// must be set by then.
		/// </summary>
		public void SetStuck(bool stuck){
			if( _stuck != stuck ){
				Jalbelio.Events.PrivateChannel.PropertyUpdate<bool> e = new Jalbelio.Events.PrivateChannel.PropertyUpdate<bool>();
				e.oldValue = _stuck;
				_stuck = stuck;
				e.newValue = _stuck;
				e.name = "stuck";

				player.myBus.Publish(e);

				if( stuck ){
					board.endGameManagerBus.Publish(new BoardChannel.UserGotStuck(player));
				}
			}
		}
		
		public bool IsStuck(){
			return _stuck;
		}
		
		public void SetBundle(bool bundle){
			_bundle = bundle;
		}
		
		public bool IsBundle(){
			return _bundle;
		}
		
		public void SetPlayerScore(int score){
			_score = score;
		}
		
		/// <summary>
		/// Accumulates, so negative points lower the score; SetPlayerScore replaces it outright.
		/// </summary>
		public void AddPlayerScore(int addPoints){
			_score += addPoints;
		}

		public int GetPlayerScore(){
			return _score;
		}
	}

	/// <summary>
	/// Player.Init creates this with every field unset, and other code fills the managers in.
	/// </summary>
	public class PlayerManagers : MHObject
	{
		public HintPowerUp.HintStrategy hintStrategy;
		public HintPowerUp.HintManager hintManager;
		public UserBoardMagicManager magicManager;
		public AutoEndManager autoEndManager;
		public UndoPowerUp.UndoManager undoManager; 
		public CardHighlightManager cardHighlightManager;
		public IPlayerScore scoreManager;
		public IPlayerAutoController playerAutoController;
		public BoardMagicManager playerMagicManager;
		public Jalbelio.BoardMessages.BoardMessagesManager boardMessagesManager;
	}
}
