// Stand-in of the game's server: an account it made, with the player's profile and statistics.
using Data;

namespace GameServer
{
    class Account
    {
        public readonly string Login;
        public readonly string Password;
        public readonly PlayerProfile Profile;
        public readonly Statistics Statistics = new Statistics();

        public Account(string login, string password, PlayerProfile profile)
        {
            Login = login;
            Password = password;
            Profile = profile;
        }

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(Profile.Nickname) ? Login : Profile.Nickname; }
        }
    }
}
