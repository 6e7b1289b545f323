/*
 * Returns true only when the settings, reloaded from disk on every call, hold at least one user
 * and the first one's username exactly matches an existing local account.
 */
using System.Threading.Tasks;

namespace GaldaVik
{
    public class PictureInPicture
    {
        public async Task<object> CheckUserStatus(dynamic input)
        {
            APPSetting setting = new APPSetting();
            var users = setting.Model.Users;
            bool isLock = false;
            if (users.Count == 0)
            {
                isLock = true;
            }else
            {
                string userName = users[0].username;
                bool isExist = WindowsUser.IsExistUserName(userName);
                if (!isExist)
                {
                    isLock = true;
                }
            }

            return !isLock;
        }
    }
}
