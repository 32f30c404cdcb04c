/*
 * Keeps the account name, password, nickname and Facebook id and name in an Info struct loaded
 * from PlayerPrefs in OnAwake. Set, ChangeNickName and Clear change the struct and then write all
 * five strings through Save. The Facebook setters write and flush only their own key.
 * AccountCleared and Fresh are stored as ints, where 1 means true.
 */
using UnityEngine;
using Universal.Patterns;

namespace Player
{
    public sealed class Credentials : SingletonBehaviour<Credentials>
    {
        /// <summary>
        /// These short strings are the PlayerPrefs keys; changing one orphans any value already
        /// stored under it.
        /// </summary>
        private const string UserNameKey = "un";
        private const string PasswordKey = "pw";
        private const string NicknameKey = "nn";
        private const string FacebookUserIdKey = "fbuid";
        private const string AccountClearedKey = "accrd";
        private const string FacebookUserNameKey = "fbun";
        private const string FreshKey = "fsh";

	    public string UserName
	    {
	        get { return _credentials.UserName; }
	    }

	    public string DisplayName
	    {
            get
            {
                // An empty or null nickname falls back to UserName.
                if (string.IsNullOrEmpty(_credentials.Nickname))
                {
                    return _credentials.UserName;
                }
                else {
                    return _credentials.Nickname;
                }
            }
        }

	    public string Password
	    {
	        get { return _credentials.Password; }
		}

        public string FacebookUserId
	    {
	        get { return _credentials.UserFbID; }
	        set
	        {
	            _credentials.UserFbID = value;
	            // Unlike Set or Save, this writes only this key and flushes at once.
	            PlayerPrefs.SetString(FacebookUserIdKey, _credentials.UserFbID);
	            PlayerPrefs.Save();
	        }
	    }
        public string FaceBookUserName
        {
	        get
	        {
	            return _credentials.FacebookUserName;
	        }
	        set
	        {
	            _credentials.FacebookUserName = value;
	            PlayerPrefs.SetString(FacebookUserNameKey, _credentials.FacebookUserName);
	            PlayerPrefs.Save();
	        } 
        }

	    private Info _credentials;
        private bool _accountCleared;
        public bool AccountCleared
        {
            get
            {
                return _accountCleared;
            }
            // Writes with SetInt but does not call PlayerPrefs.Save, so the value reaches disk
            // with the next Save.
            private set
            {
                _accountCleared = value;
                PlayerPrefs.SetInt(AccountClearedKey, _accountCleared?1:0);
            }
        }

	    public bool Fresh
		{
			// Read straight from PlayerPrefs on each access; a missing key counts as fresh.
			get{ return PlayerPrefs.GetInt (FreshKey, 1) == 1; }
			set
			{
				PlayerPrefs.SetInt (FreshKey, value ? 1 : 0);
			}
		}

	    protected override void OnAwake()
	    {
		    // A missing key gives an empty string, so a first run ends with empty fields.
		    string userName = PlayerPrefs.GetString(UserNameKey);
		    string password = PlayerPrefs.GetString(PasswordKey);
		    string nickName = PlayerPrefs.GetString(NicknameKey, string.Empty);
		    string facebookId = PlayerPrefs.GetString(FacebookUserIdKey);
		    string facebookName = PlayerPrefs.GetString(FacebookUserNameKey, string.Empty);
		    AccountCleared = PlayerPrefs.GetInt(AccountClearedKey, 0) == 1;

		    _credentials = new Info
		    {
			    UserName = userName,
			    Password = password,
			    Nickname = nickName,
			    UserFbID = facebookId,
			    FacebookUserName = facebookName
		    };
        }

	    public bool IsSavedBefore()
	    {
	        // Only true when both the user name and the password are non-empty.
	        return !string.IsNullOrEmpty(_credentials.UserName) && !string.IsNullOrEmpty(_credentials.Password);
	    }

	    public bool HasFaceBook()
	    {
		    return !string.IsNullOrEmpty(_credentials.UserFbID);
	    }

	    public void  Save()
	    {
			PlayerPrefs.SetString(UserNameKey, _credentials.UserName);
			PlayerPrefs.SetString(PasswordKey, _credentials.Password);
			PlayerPrefs.SetString(NicknameKey, _credentials.Nickname);
			PlayerPrefs.SetString(FacebookUserIdKey, _credentials.UserFbID);
			PlayerPrefs.SetString(FacebookUserNameKey, _credentials.FacebookUserName);

			PlayerPrefs.Save ();
	    }

	    public bool Set(string username, string password, string nickname = null)
	    {
		    bool isChanged = false;
		    // Only user name and password changes count toward the return value. A null or empty
		    // nickname keeps the current one.
		    if (username != _credentials.UserName)
		    {
			    _credentials.UserName = username;
			    isChanged = true;
		    }
		    if (password != _credentials.Password)
		    {
			    _credentials.Password = password;
			    isChanged = true;
		    }

            if (!string.IsNullOrEmpty(nickname))
		    {
			    _credentials.Nickname = nickname;
		    }

            // Saves even when nothing changed.
            Save();

            return isChanged;
	    }

	    public void ChangeNickName(string newNickname)
	    {
		    _credentials.Nickname = newNickname;
		    Save();
	    }

	    public void Clear(bool ignoreFacebookData)
	    {
			Debug.Log ("clearing credentials from device......");
	        // Order: mark fresh, wipe the struct, reset the rate-us state, persist the blanks,
	        // then set the cleared flag.
	        Fresh = true;
            _credentials.Clear(ignoreFacebookData);
            MainScreen.RateUsManager.Instance.ForceReset();
            Save ();
            AccountCleared = true;
	    }

        /// <summary>
        /// Mutable struct held in a field, so Clear called on _credentials changes the stored copy
        /// in place.
        /// </summary>
        public struct Info
        {
            public string UserName;
            public string Password;
            public string Nickname;
            public string UserFbID;
            public string FacebookUserName;

            public void Clear(bool ignoreFacebookData)
            {
                UserName = string.Empty;
                Password = string.Empty;
                Nickname = string.Empty;
                // Passing true keeps the Facebook id and name, so HasFaceBook stays as it was.
                if (!ignoreFacebookData)
                {
                    FacebookUserName = string.Empty;
                    UserFbID = string.Empty;
                }
            }
        }
    }
}
