using Hydra.Core;
using Worm;
using Worm.Authentication;

namespace Hydra.Enova
{
	/// <summary>
	/// Пользователь базы данных Enov-и
	/// </summary>
	public interface IEnovaUser:IUser
	{
		/// <summary>
		/// Сменить пароль
		/// </summary>
		/// <param name="credential">учетные данные класса сессии</param>
		/// <param name="oldPassword">старый пароль</param>
		/// <param name="newPassword">новый пароль</param>
		/// <returns>результат смены пароля</returns>
		Result ChangePassword( SessionCredential credential, string oldPassword, string newPassword );
	}
}
