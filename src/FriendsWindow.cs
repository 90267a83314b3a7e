/*
 * Shows the player's social contacts in four tabs: own friends, suggestions with pending requests,
 * people who helped the player, and people who need help. Each entry becomes a card cloned from a
 * hidden template, and its buttons change GameManager's shared lists at once and then call the
 * server. Card states are set by setFriendCardAction, which re-runs on the same card after each
 * action, and tab badges are then refreshed by UpdateTabIndicators. Linking the social account
 * runs FBInvite or FBLogin, then SetFacebookId, then PickSave, with save sending paused meanwhile.
 * Awake must run before Init, since drawing uses the objects it caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using DG.Tweening;
using Stores;

public class FriendsWindow : Window {
	/// <summary>
	/// Tab ids start at 1; both tab lists are indexed with id - 1, matching children Tab1 to Tab4.
	/// </summary>
	private const int TAB_MY_FRIENDS = 1;
	private const int TAB_RANDOM_FRIENDS = 2;
	private const int TAB_HELPED = 3;
	private const int TAB_NEEDS_HELP = 4;

	/// <summary>
	/// One object per tab in each list, filled in order by Awake; SelectTab shows exactly one
	/// active variant and the inactive variants of the rest.
	/// </summary>
	private List<GameObject> _activeTabs = new List<GameObject>( );
	private List<GameObject> _inactiveTabs = new List<GameObject>( );
	/// <summary>
	/// The first DrawFriends shows suggestions unless SelectTab has been called before it.
	/// </summary>
	private int _currentActiveTab = TAB_RANDOM_FRIENDS;

	private GameObject _scrollView;
	private GameObject _scrollViewContainer;
	private GameObject _fbButtonExample;
	private GameObject _friendExample;
	private GameObject _noFriendsText;
	private GameObject _inviteButton;
	private GameObject _bottomText;
	/// <summary>
	/// Set only when DrawFriends builds the link card; the login and linking callbacks swap its
	/// button and spinner.
	/// </summary>
	private GameObject _currentFBTab;
	/// <summary>
	/// Avatar image objects keyed by social id whose picture was not yet loaded when the card was
	/// drawn; recreated by each DrawFriends and drained by Update.
	/// </summary>
	private Dictionary<string,GameObject> _unfilledFacebookPictures;

	/// <summary>
	/// Does nothing when the SDK is not initialized; without a login or a linked id it runs the
	/// login flow instead of inviting.
	/// </summary>
	public void FBInvite ( ) {
		if ( FB.IsInitialized == true && ( FB.IsLoggedIn == false || GameState.Instance.FacebookIdIsSet == false ) ) {
			FBLogin( );

		} else if ( FB.IsInitialized == true && FB.IsLoggedIn == true && GameState.Instance.FacebookIdIsSet == true ) {
			// Only the localized message and a callback that logs the raw result are passed.
			FB.AppRequest( LanguageManager.Instance.GetTextValue( "facebook_invite" ), null, null, null, null, null, null, result => {
				Debug.Log( result.RawResult );
			} );
		}
	}

	/// <summary>
	/// Runs only under the same condition as the login branch of FBInvite, and clears the linked
	/// flag before starting.
	/// </summary>
	public void FBLogin ( ) {
		if ( FB.IsInitialized == true && ( FB.IsLoggedIn == false || GameState.Instance.FacebookIdIsSet == false ) ) {
			GameState.Instance.FacebookIdIsSet = false;
			// The link card is drawn on the friends tab only; an invite from another tab has none.
			if ( this._currentFBTab != null ) {
				this._currentFBTab.transform.Find("GreenButtonBig").gameObject.SetActive(false);
				this._currentFBTab.transform.Find("Spinner").gameObject.SetActive(true);
			}
			// Saves stay paused until linking succeeds, login fails, or the savings window closes;
			// each of those paths sets the flag back to false.
			GameManager.instance.ServerActions.sendSavePaused = true;
			if ( FB.IsLoggedIn == false ) {
				var perms = new List<string>( ) {
				"public_profile",
				"email",
				"user_friends"
			};

				// After the dialog, friends are fetched again before deciding, so the lists are
				// current when linking starts.
				FB.LogInWithReadPermissions( perms, result => {
					// Friends are reloaded after login whether it succeeded or not; on failure the
					// link button comes back, the spinner hides and saving resumes.
					GameManager.instance.GetFriends( ( ) => {
						if ( FB.IsLoggedIn == true ) {
							this.SetFacebookId( );

						} else {
							if ( this._currentFBTab != null ) {
								this._currentFBTab.transform.Find("GreenButtonBig").gameObject.SetActive(true);
								this._currentFBTab.transform.Find("Spinner").gameObject.SetActive(false);
							}
							GameManager.instance.ServerActions.sendSavePaused = false;
						}
					}, true );
				} );

				// Runs right after the login request is issued, not inside its callback, so it is
				// recorded whatever the outcome.
				AnalyticsProcessor.TrackSocialLogin( "FB" );
			} else {
				// Already logged in but not linked: skips the dialog and links straight away.
				this.SetFacebookId( );
			}
		}
	}


	/// <summary>
	/// Sends the current token's user id to the server, so a logged-in token is needed. A reply of
	/// "ok" leads to PickSave and then marks the account linked; any other reply is shown in the
	/// savings window. Both paths end by resuming saves, granting 5 diamonds and redrawing the
	/// current tab.
	/// </summary>
	public void SetFacebookId ( ) {
		GameManager.instance.ServerActions.SetFacebookId( AccessToken.CurrentAccessToken.UserId, downloadHandler => {
			if ( downloadHandler.text != "ok" ) {
				if ( this._currentFBTab != null ) {
					this._currentFBTab.transform.Find("GreenButtonBig").gameObject.SetActive(true);
					this._currentFBTab.transform.Find("Spinner").gameObject.SetActive(false);
				}
				// The non-ok reply body is parsed as JSON and passed to the savings window as its
				// payload; the rest runs when that window calls back.
				JSONObject result = new JSONObject( downloadHandler.text, -2, false, false );
				GameManager.instance.GUI.showWindow( "SavingsWindow", result, ( ) => {
					GameManager.instance.ServerActions.sendSavePaused = false;
					var rewardItems = new List<UserOrderResult>(
						new UserOrderResult[] {
						new UserOrderResult {
							item_id = ItemConfiguration.ITEM_DIAMONDS,
							item_count = 5
						}
					} );
					GameState.Instance.AddItems( rewardItems, "Unknown", 0, false );
					FlyingIcon.AnimateIcons( rewardItems, GameManager.instance.GUI.normalMode.transform );

					// Redraws only while the window is shown; SelectTab re-runs DrawFriends for
					// the same tab.
					if ( gameObject.activeSelf ) {
						SelectTab( this._currentActiveTab );
					}


				} );


			} else {
				// Sends the device id; the reply is not read, only used as the signal to finish
				// linking.
				GameManager.instance.ServerActions.PickSave( DeviceIdentifier.DeviceId, handler => {
					if ( this._currentFBTab != null ) {
						this._currentFBTab.transform.Find("GreenButtonBig").gameObject.SetActive(true);
						this._currentFBTab.transform.Find("Spinner").gameObject.SetActive(false);
					}
					GameState.Instance.FacebookIdIsSet = true;
					// Convert.ToInt64 throws FormatException if the user id string is not numeric.
					SaveHolder.instance.UserFBId = Convert.ToInt64( AccessToken.CurrentAccessToken.UserId );
					GameManager.instance.ServerActions.sendSavePaused = false;
					var rewardItems = new List<UserOrderResult>(
						new UserOrderResult[] {
						new UserOrderResult {
							item_id = ItemConfiguration.ITEM_DIAMONDS,
							item_count = 5
						}
					} );
					GameState.Instance.AddItems( rewardItems, "Unknown", 0, false );
					FlyingIcon.AnimateIcons( rewardItems, GameManager.instance.GUI.normalMode.transform );

					if ( gameObject.activeSelf ) {
						SelectTab( this._currentActiveTab );
					}
				} );

			}
		} );

	}

	/// <summary>
	/// Caches tab objects and panel children by hierarchy path; a missing path makes Find return
	/// null and the .gameObject access throw.
	/// </summary>
	void Awake ( ) {
		// Running i from 1 to 4 keeps list index i - 1 equal to tab id - 1.
		for ( int i = 1; i <= 4; i++ ) {
			this._activeTabs.Add( transform.Find( "Panel/TabActive/Tab" + i ).gameObject );
			this._inactiveTabs.Add( transform.Find( "Panel/TabInactive/Tab" + i ).gameObject );
		}
		this._scrollView = transform.Find("Panel/ScrollView").gameObject;
		this._scrollViewContainer = transform.Find("Panel/ScrollView/Viewport/Content").gameObject;
		this._fbButtonExample = transform.Find("Panel/ScrollView/Viewport/Content/Fb").gameObject;
		// Templates are hidden so only their clones show in the list.
		this._fbButtonExample.SetActive( false );
		this._friendExample = transform.Find("Panel/ScrollView/Viewport/Content/Neighbor").gameObject;
		this._friendExample.SetActive( false );
		this._noFriendsText = transform.Find("Panel/TextDefault").gameObject;
		this._inviteButton = transform.Find("Panel/GreenButton_Invite").gameObject;
		this._bottomText = transform.Find("Panel/TextDesc").gameObject;
	}

	/// <summary>
	/// While opening, the list is pinned to its left edge. Each frame, pending avatars whose
	/// pictures have arrived in GameManager.facebookPictures are filled and dropped from the
	/// waiting map, and the refresh countdown is retyped.
	/// </summary>
	void Update() {
		if ( this.IsOpening == true ) {
			this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;
		}

		if ( this._unfilledFacebookPictures.Count > 0 ) {
			// Keys are copied with ToList so entries can be removed without breaking the
			// enumeration.
			foreach ( string userFBId in this._unfilledFacebookPictures.Keys.ToList( ) ) {
				if ( GameManager.instance.facebookPictures.ContainsKey( userFBId ) ) {
					this._unfilledFacebookPictures[userFBId].GetComponent<Image>( ).sprite = GameManager.instance.facebookPictures[userFBId];
					this._unfilledFacebookPictures.Remove( userFBId );
				}
			}
		}

		UpdateBottomText( );
	}
    /// <summary>
    /// The base initialization runs first, then the list for the current tab is built.
    /// </summary>
    public override void Init(object payload, Action callback) {
		base.Init(payload, callback);
		DrawFriends();
	}

	/// <summary>
	/// Rebuilds the list for _currentActiveTab and counts the cards it makes. The link card is
	/// counted too, so an unlinked player on the friends tab never sees the empty-list text.
	/// </summary>
	public void DrawFriends() {
		// Only active children are removed here; the inactive templates stay.
		Helpers.RemoveAllInactiveChildren( this._scrollViewContainer );
		this._unfilledFacebookPictures = new Dictionary<string, GameObject>();

		var childCounter = 0;

		// The link card appears only when the SDK is initialized and the player is either not
		// logged in or not linked.
		if ( this._currentActiveTab == TAB_MY_FRIENDS && FB.IsInitialized == true ) {
			if ( FB.IsLoggedIn == false || GameState.Instance.FacebookIdIsSet == false ) {
				this._currentFBTab = Instantiate( this._fbButtonExample, this._scrollViewContainer.transform );
				this._currentFBTab.SetActive( true );
				childCounter++;
			}
		}

		if ( this._currentActiveTab == TAB_MY_FRIENDS ) {
			for ( int i = 0; i < GameManager.instance.userFriends.Count; i++ ) {				
			    drawBasicFriendPanel( GameManager.instance.userFriends[i] );
				childCounter++;
			}

			this._bottomText.SetActive( false );
			this._inviteButton.SetActive( true );

		} else if ( this._currentActiveTab == TAB_RANDOM_FRIENDS ) {
			// Order on suggestions: incoming requests, then suggestions not already in either
			// request list (matched by id), then outgoing requests. Example: suggestions 5, 7, 9,
			// incoming 7, outgoing 9 give cards 7, 5, 9.
			for ( int i = 0; i < GameManager.instance.inRequests.Count; i++ ) {
				drawBasicFriendPanel( GameManager.instance.inRequests[i] );
				childCounter++;

			}

			for ( int i = 0; i < GameManager.instance.randomFriends.Count; i++ ) {
				string friendId = GameManager.instance.randomFriends[i]["id"].i.ToString();
				if ( GameManager.instance.inRequests.Any( inFriend => {
					return inFriend["id"].i.ToString() == friendId;
				} ) ) {
					continue;
				}
				if ( GameManager.instance.outRequests.Any( outFriend => {
					return outFriend["id"].i.ToString() == friendId;
				} ) ) {
					continue;
				}
				drawBasicFriendPanel( GameManager.instance.randomFriends[i] );
				childCounter++;
			}

			for ( int i = 0; i < GameManager.instance.outRequests.Count; i++ ) {
				drawBasicFriendPanel( GameManager.instance.outRequests[i] );
				childCounter++;
			}

			// The text is shown before UpdateBottomText is called, since that method returns early
			// while the text is hidden.
			this._bottomText.SetActive( true );
			this._inviteButton.SetActive( false );
			UpdateBottomText( );

		} else if ( this._currentActiveTab == TAB_HELPED ) {
			// Keeps the first help record per helper, so three helps from user 12 and one from
			// user 15 give two cards.
			var helpedFriends = GameManager.instance.helpsToMe.GroupBy( help => {
				return help["out_user_id"].i;
			} ).Select( g => g.First( ) ).ToList( );
			for ( int i = 0; i < helpedFriends.Count; i++ ) {
				drawBasicFriendPanel( helpedFriends[i] );
				childCounter++;
			}
			this._bottomText.SetActive( false );
			this._inviteButton.SetActive( true );

		} else if ( this._currentActiveTab == TAB_NEEDS_HELP ) {
			// Rewards are grouped per in_user_id, then open requests (out_user_id 0) are grouped
			// the same way; a person in both lists gets two cards.
			var friendsNeedHelp = GameManager.instance.helpRewards.GroupBy( help => {
				return help["in_user_id"].i;
			} ).Select( g => g.First( ) ).ToList( );
			for ( int i = 0; i < friendsNeedHelp.Count; i++ ) {
				drawBasicFriendPanel( friendsNeedHelp[i] );
				childCounter++;
			}

			var friendRequestsNeedHelp = GameManager.instance.friendsHelpRequests.Where( help => {
				return help["out_user_id"].i == 0;
			} ).GroupBy( help => {
				return help["in_user_id"].i;
			} ).Select( g => g.First( ) ).ToList( );
			for ( int i = 0; i < friendRequestsNeedHelp.Count; i++ ) {
				drawBasicFriendPanel( friendRequestsNeedHelp[i] );
				childCounter++;
			}
			this._bottomText.SetActive( false );
			this._inviteButton.SetActive( true );
		}

		// The empty-list text is chosen per tab.
		if ( childCounter == 0 ) {
			this._noFriendsText.SetActive( true );
			if ( this._currentActiveTab == TAB_MY_FRIENDS ) {
				this._noFriendsText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_text_no_friends" );
			} else if ( this._currentActiveTab == TAB_RANDOM_FRIENDS ) {
				this._noFriendsText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_text_all_invited" );
			} else if ( this._currentActiveTab == TAB_HELPED ) {
				this._noFriendsText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_text_no_helped" );
			} else if ( this._currentActiveTab == TAB_NEEDS_HELP ) {
				this._noFriendsText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_text_no_need" );
			}

		} else {
			this._noFriendsText.SetActive( false );
		}

		// Resets the scroll to the left edge after the rebuild.
		this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;

		UpdateTabIndicators( );
	}

	/// <summary>
	/// Acts only while the bottom text is shown and the suggestions tab is current. If
	/// lastFriendsTime + FRIENDS_UPDATE_TIME is 1600 and the current time is 1300, the text ends
	/// with 300 formatted by SecondsToHHMMSS; at 1600 or later it shows the refreshing text.
	/// </summary>
	public void UpdateBottomText ( ) {
		if ( this._bottomText.activeSelf == false ) {
			return;
		}

		if ( this._currentActiveTab == TAB_RANDOM_FRIENDS ) {
			var currentTime = Helpers.GetCurrentTime();
			if ( currentTime >= GameManager.instance.lastFriendsTime + GameManager.FRIENDS_UPDATE_TIME ) {				
				this._bottomText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_refreshing" );
			} else {
				this._bottomText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_refresh_in" ) + Helpers.SecondsToHHMMSS( GameManager.instance.lastFriendsTime + GameManager.FRIENDS_UPDATE_TIME - currentTime );
			}
		}

	}

	/// <summary>
	/// tabIndex must be 1 to 4, or the list index throws. Every tab is reset to its inactive
	/// variant before the chosen one is flipped, and the current tab is stored before DrawFriends
	/// reads it.
	/// </summary>
	public void SelectTab ( int tabIndex ) {
		for ( int i = 0; i < this._activeTabs.Count; i++ ) {
			this._activeTabs[i].SetActive( false );
			this._inactiveTabs[i].SetActive( true );
		}

		this._activeTabs[tabIndex - 1].SetActive( true );
		this._inactiveTabs[tabIndex - 1].SetActive( false );

		this._currentActiveTab = tabIndex;

		DrawFriends( );
	}

	/// <summary>
	/// The friends tab never gets a badge. Each badge is set on both tab variants, so it shows
	/// whichever one is visible.
	/// </summary>
	public void UpdateTabIndicators ( ) {
		this._activeTabs[TAB_MY_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive( false );
		this._inactiveTabs[TAB_MY_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive( false );

		int newRequestsCount = GameManager.instance.inRequests.Count;

		// The suggestions badge is the count of incoming requests.
		this._activeTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive( newRequestsCount > 0 );
		this._inactiveTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive( newRequestsCount > 0 );
		if ( newRequestsCount > 0 ) {
			this._activeTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState( ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, newRequestsCount );
			this._inactiveTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState( ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, newRequestsCount );
		}

		// Counts distinct helpers among helps with accepted 0.
		var rewardedHelpRequests = GameManager.instance.helpsToMe.Where( help => help["accepted"].i == 0 ).GroupBy( help => help["out_user_id"].i ).Select( g => g.First( ) ).ToList( ).Count;
		this._activeTabs[TAB_HELPED - 1].transform.Find("Indicator").gameObject.SetActive( rewardedHelpRequests > 0 );
		this._inactiveTabs[TAB_HELPED - 1].transform.Find("Indicator").gameObject.SetActive( rewardedHelpRequests > 0 );
		if ( rewardedHelpRequests > 0 ) {
			this._activeTabs[TAB_HELPED - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState( ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, rewardedHelpRequests );
			this._inactiveTabs[TAB_HELPED - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState( ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, rewardedHelpRequests );
		}

		int requestsInProgress = GameManager.instance.friendsHelpRequests.Where( help => help["out_user_id"].i == 0 ).GroupBy( help => help["in_user_id"].i ).Select( g => g.First( ) ).ToList( ).Count;
		int helpRewardsToGet = GameManager.instance.helpRewards.GroupBy( help => help["in_user_id"].i ).Select( g => g.First( ) ).ToList( ).Count;
		// Matches the needs-help cards: open requests from users 3, 3 and 4 plus a reward from
		// user 4 give 2 + 1 = 3.
		int needsHelpTotal = requestsInProgress + helpRewardsToGet;
		this._activeTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").gameObject.SetActive( needsHelpTotal > 0 );
		this._inactiveTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").gameObject.SetActive( needsHelpTotal > 0 );
		if ( needsHelpTotal > 0 ) {
			this._activeTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState( ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, needsHelpTotal );
			this._inactiveTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState( ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, needsHelpTotal );
		}
	}

	/// <summary>
	/// Clones the card template. The name is first_name from facebookInfo when facebook_id is set
	/// and known there, otherwise "User" followed by the id. The level comes from exp, and the
	/// card's marker shows help activity for this id.
	/// </summary>
	private GameObject drawBasicFriendPanel ( JSONObject friendObject ) {
		string friendId = friendObject["id"].i.ToString();

		var friendCard = Instantiate( this._friendExample, this._scrollViewContainer.transform );
		friendCard.SetActive( true );

		if ( friendObject["facebook_id"].IsNull == false && GameManager.instance.facebookInfo.ContainsKey( friendObject["facebook_id"].i.ToString() ) ) {
			friendCard.transform.Find("TextName").GetComponent<Text>().text = GameManager.instance.facebookInfo[friendObject["facebook_id"].i.ToString( )]["first_name"].str;
		} else {
			friendCard.transform.Find("TextName").GetComponent<Text>().text = "User" + friendObject["id"].i;
		}

		// avatar

		if ( friendObject["facebook_id"].IsNull == false && GameManager.instance.facebookInfo.ContainsKey( friendObject["facebook_id"].i.ToString() ) ) {
			if ( GameManager.instance.facebookPictures.ContainsKey( friendObject["facebook_id"].i.ToString() ) ) {
				friendCard.transform.Find("Avatar").GetComponent<Image>().sprite = GameManager.instance.facebookPictures[friendObject["facebook_id"].i.ToString( )];
			} else {
				// One social id can be on two cards of the same draw (needs-help lists a friend from
				// both lists); the later card takes the waiting place.
				this._unfilledFacebookPictures[friendObject["facebook_id"].i.ToString()] = friendCard.transform.Find("Avatar").gameObject;
			}
		}

		friendCard.transform.Find("NeighborLevel/Text").GetComponent<Text>().text = GameState.Instance.getUserLevel( Convert.ToInt32( friendObject["exp"].i ), false ).ToString( );

		// The marker lights when any help record, or any open help request with out_user_id 0,
		// carries this card's id.
		if ( GameManager.instance.helpsToMe.Any( help => help["id"].i.ToString() == friendId ) || GameManager.instance.friendsHelpRequests.Any( help => help["id"].i.ToString() == friendId && help["out_user_id"].i == 0 ) ) {
			friendCard.transform.Find("Indicator").gameObject.SetActive( true );
		} else {
			friendCard.transform.Find("Indicator").gameObject.SetActive( false );
		}

		this.setFriendCardAction( friendCard, friendId, friendObject );

		return friendCard;
	}

	/// <summary>
	/// Sets the cancel button and the main button from the person's current state. The cancel check
	/// matches friends by id, outgoing requests by in_user_id and incoming requests by out_user_id.
	/// Cancel is offered only when facebook_id is null or not in userFacebookFriends.
	/// </summary>
	private void setFriendCardAction ( GameObject friend, string friendId, JSONObject friendObject ) {
		if ( GameManager.instance.userFriends.Any( userFriend => userFriend["id"].i.ToString() == friendId ) || GameManager.instance.outRequests.Any( outRequest => outRequest["in_user_id"].i.ToString() == friendId ) || GameManager.instance.inRequests.Any( inRequest => inRequest["out_user_id"].i.ToString() == friendId ) ) {
			if ( friendObject["facebook_id"].IsNull == true || friendObject["facebook_id"].IsNull == false && GameManager.instance.userFacebookFriends.Contains( friendObject["facebook_id"].i.ToString() ) == false ) {
				friend.transform.Find("ButtonCancel").gameObject.SetActive( true );

				// The cancel button is cleared before adding, as the card is redrawn through this
				// method after each action.
				friend.transform.Find("ButtonCancel").GetComponent<Button>().onClick.RemoveAllListeners();
				friend.transform.Find("ButtonCancel").GetComponent<Button>().onClick.AddListener( ( ) => {
					// The server reply is ignored; the local lists are pruned by id at once.
					GameManager.instance.ServerActions.RemoveFriend( friendId, downloadHandler => {
					} );
					GameManager.instance.userFriends.RemoveAll( userFriend => userFriend["id"].i.ToString() == friendId );
					GameManager.instance.outRequests.RemoveAll( outRequest => outRequest["id"].i.ToString() == friendId );
					GameManager.instance.inRequests.RemoveAll( inRequest => inRequest["id"].i.ToString() == friendId );

					// On the friends and suggestions tabs the person no longer belongs, so the
					// card goes; on other tabs only the button hides.
					if ( this._currentActiveTab == TAB_MY_FRIENDS || this._currentActiveTab == TAB_RANDOM_FRIENDS ) {
						UnityEngine.Object.Destroy( friend );
					} else {
						friend.transform.Find("ButtonCancel").gameObject.SetActive( false );
					}
				} );
			} else {
				friend.transform.Find("ButtonCancel").gameObject.SetActive( false );
			}
		} else {
			friend.transform.Find("ButtonCancel").gameObject.SetActive( false );
		}

		// Cleared because this method re-runs on the same card after every action; otherwise one
		// click would fire old handlers as well.
		friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.RemoveAllListeners();

		// Branches in order: reward to claim, friend (visit), incoming request (accept), outgoing
		// request (added, no button), else suggestion (add). A friend with a pending reward
		// therefore sees the claim button, not visit.
		var helpRewards = GameManager.instance.helpRewards.Where( userFriend => userFriend["id"].i.ToString() == friendId ).ToList( );
		friend.transform.Find("Avatar/Tickets").gameObject.SetActive( helpRewards.Count > 0 );
		if ( helpRewards.Count > 0 ) {
			// Always shows ×1; each click claims one reward. With two rewards for id 8, the first
			// click removes the first one, the rebind finds the other, and the button stays.
			friend.transform.Find("Avatar/Tickets/IconTicket/Text").GetComponent<Text>().text = "×" + 1;
			friend.transform.Find("GreenButtonBig").gameObject.SetActive( true );
			friend.transform.Find("Added").gameObject.SetActive( false );
			friend.transform.Find("TextComment").gameObject.SetActive( false );

			friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener( ( ) => {
				// helpRewards is the list captured when the card was bound; records matching its
				// first entry on id, type, help id and sub id are all removed.
				GameManager.instance.helpRewards.RemoveAll( helpReward => helpReward["id"].i.ToString() == friendId && helpReward["help_type"].str == helpRewards[0]["help_type"].str && helpReward["help_id"].i.ToString() == helpRewards[0]["help_id"].i.ToString() && helpReward["help_sub_id"].i.ToString() == helpRewards[0]["help_sub_id"].i.ToString() );
				this.setFriendCardAction( friend, friendId, friendObject );

				var rewardItems = new List<UserItem>( ) {
					new UserItem( ItemConfiguration.ITEM_TICKET, 1 )
				};
				// The ticket is granted locally before the server call, whose reply is ignored.
				GameState.Instance.AddItems( rewardItems, "Boat", 0, false );
				FlyingIcon.AnimateIcons( rewardItems, friend.transform.Find("Avatar") );

				GameManager.instance.ServerActions.AcceptReward( helpRewards[0]["id"].i.ToString(), helpRewards[0]["help_type"].str, helpRewards[0]["help_id"].i.ToString(), helpRewards[0]["help_sub_id"].i.ToString(), downloadHandler => {
				} );



				this.UpdateTabIndicators( );
			} );

			friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_accept" );

		} else if ( GameManager.instance.userFriends.Any( userFriend => userFriend["id"].i.ToString() == friendId ) ) {
			// Hidden while the player is already at a friend's farm.
			friend.transform.Find("GreenButtonBig").gameObject.SetActive( !GameManager.instance.atFriendsFarm );
			friend.transform.Find("Added").gameObject.SetActive( false );
			friend.transform.Find("TextComment").gameObject.SetActive( false );

			friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener( ( ) => {
			    Debug.Log("To friend " + friendId);
				// The visit window opens first; changeUser receives the location reply text.
				GameManager.instance.GUI.showWindow( "FriendVisitWindow", true, null );
				GameManager.instance.ServerActions.GetUserLocation( friendId, downloadHandler => {
				    GameManager.instance.changeUser(friendId, friendObject, downloadHandler.text, true);
				} );
			} );


			friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_visit" );

		} else if ( GameManager.instance.inRequests.Any( inRequest => inRequest["id"].i.ToString() == friendId ) ) {
			friend.transform.Find("GreenButtonBig").gameObject.SetActive( true );
			friend.transform.Find("Added").gameObject.SetActive( false );
			friend.transform.Find("TextComment").gameObject.SetActive( false );

			friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener( ( ) => {
				// Moves the first matching incoming record into friends before the server call.
				GameManager.instance.userFriends.Add( GameManager.instance.inRequests.Where( inRequest => inRequest["id"].i.ToString() == friendId ).ToList( )[0] );
				GameManager.instance.inRequests.RemoveAll( inRequest => inRequest["id"].i.ToString() == friendId );

				GameManager.instance.ServerActions.AddFriend( friendId, downloadHandler => {

				} );

				// A friend has no place on suggestions, so the card goes; elsewhere the rebind
				// shows the visit button.
				if ( this._currentActiveTab == TAB_RANDOM_FRIENDS ) {
					UnityEngine.Object.Destroy( friend );
				} else {
					this.setFriendCardAction( friend, friendId, friendObject );
				}

				this.UpdateTabIndicators( );
			} );

			friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_accept" );

		} else if ( GameManager.instance.outRequests.Any( outRequest => outRequest["id"].i.ToString() == friendId ) ) {
			// Waiting state: no main button and no listener; only the added mark and comment show.
			friend.transform.Find("GreenButtonBig").gameObject.SetActive( false );
			friend.transform.Find("Added").gameObject.SetActive( true );
			friend.transform.Find("TextComment").gameObject.SetActive( true );
		} else {
			friend.transform.Find("GreenButtonBig").gameObject.SetActive( true );
			friend.transform.Find("Added").gameObject.SetActive( false );
			friend.transform.Find("TextComment").gameObject.SetActive( false );
			friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener( ( ) => {
				// The suggestion record gets out_user_id 0, in_user_id set to the id and accepted
				// 0, so it reads as an outgoing request. It moves to outRequests and the card is
				// rebound before the server replies.
				var newFriend = GameManager.instance.randomFriends.Where( randomFriend => randomFriend["id"].i.ToString() == friendId ).ToList( )[0];
				newFriend.AddField( "out_user_id" , 0 );
				newFriend.AddField( "in_user_id" , System.Convert.ToInt64( friendId ) );
				newFriend.AddField( "accepted" , 0 );

				GameManager.instance.outRequests.Add( newFriend );
				GameManager.instance.randomFriends.RemoveAll( randomFriend => randomFriend["id"].i.ToString() == friendId );

				this.setFriendCardAction( friend, friendId, friendObject );
				this.UpdateTabIndicators( );

				GameManager.instance.ServerActions.AddFriend( friendId, downloadHandler => {
					// A reply of "1" means the add completed as a mutual friendship, so the row
					// moves on from outgoing requests to friends, unless the player has cancelled it
					// meanwhile.
					if ( downloadHandler.text == "1" && GameManager.instance.outRequests.Any( outRequest => outRequest["id"].i.ToString() == friendId ) ) {
						GameManager.instance.userFriends.Add( GameManager.instance.outRequests.Where( randomFriend => randomFriend["id"].i.ToString() == friendId ).ToList( )[0] );
						GameManager.instance.outRequests.RemoveAll( outRequest => outRequest["id"].i.ToString() == friendId );
						GameManager.instance.inRequests.RemoveAll( inRequest => inRequest["id"].i.ToString() == friendId );
						// The rebind now lands in the friend branch and shows the visit button.
						this.setFriendCardAction( friend, friendId, friendObject );
						this.UpdateTabIndicators( );
					}
				} );
			} );

			friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue( "friend_panel_neighbor_button" );
		}
	}
}
