/*
 * Holds the user's profile fields: display name, avatar, HW login token and user id, Facebook
 * name, id and token, and game version. Setters change these fields and, except where noted, raise
 * DataInvalidatedEvent so listeners can persist the change.
 */
using System;

//Юзерские данные
namespace SaveData
{
    public class UserProfileSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public string name              {get; private set;}
        public string avatarName        {get; private set;}
        public string hwLoginToken      {get; private set;}
        public string hwUserId          {get; private set;}

        //FB userdata
        public string fbName            {get; private set;}
        public string fbLoggedUserId    {get; private set;}
        public string fbLoggedUserToken {get; private set;}

        //Version
        public int    gameVersion       { get; private set; }


        public UserProfileSaveData()
        {
            // A new profile starts with placeholder names and game version 0. The tokens and ids
            // stay null until set.
            name = "User";
            avatarName = "user";

            fbName  = "Facebook User";
            gameVersion = 0;
        }

        public void SetUserProfile(string hwLoginToken, string hwUserId)
        {
            this.hwLoginToken = hwLoginToken;
            this.hwUserId = hwUserId;

            DataInvalidatedEvent?.Call(this);
        }

        /// <summary>
        /// Отвязывает данные профиля от HW. Данные можно больше не использовать синхронизации с сервером HW
        /// </summary>
        public void HideUserDataAndSetFBName(string newFBName)
        {
            // Clears the HW credentials, name and avatar, keeps only the given Facebook name, and
            // builds the Facebook id from that name. It raises no DataInvalidatedEvent itself.
            name = string.Empty;
            avatarName = string.Empty;
            fbName = newFBName;
            hwLoginToken = string.Empty;
            hwUserId = string.Empty;
            fbLoggedUserToken = string.Empty;
            // The id is set to a non-empty string here, so IsFBAttachedToProfile returns true
            // afterwards.
            fbLoggedUserId = "ID-from:"+newFBName;            
        }

        public void SetFBLoggedData(string userId, string userToken)
        {
            fbLoggedUserId = userId;
            fbLoggedUserToken = userToken;

            DataInvalidatedEvent?.Call(this);
        }

        public void SetGameVersion(int versionAsLinearNumber)
        {
            gameVersion = versionAsLinearNumber;

            DataInvalidatedEvent?.Call(this);
        }

        public void SetFBName(string fbName)
        {
            this.fbName = fbName;

            DataInvalidatedEvent?.Call(this);
        }

        public bool IsFBAttachedToProfile()
        {
            // Facebook counts as attached whenever the id is neither null nor empty; the token is
            // not checked.
            return !string.IsNullOrEmpty(this.fbLoggedUserId);
        }

        public void SetFBFrom(UserProfileSaveData from)
        {
            // Copies only the three Facebook fields from the other profile and raises no
            // DataInvalidatedEvent.
            fbLoggedUserId      = from.fbLoggedUserId;
            fbLoggedUserToken   = from.fbLoggedUserToken;
            fbName              = from.fbName;
        }
    }
}
