using System;
using Worm;
using Hydra.Core;

namespace Hydra.Enova
{
	/// <summary>
	/// Строка документа
	/// </summary>
	public interface IEnovaDocumentLine:IDocumentLine, IDbObject, ICloneable,IEquatable<IDbObject>
	{
		/// <summary>
		/// Числитель курса
		/// </summary>
		int RateNum { get; set; }

		/// <summary>
		/// Знаменатель курса
		/// </summary>
		int RateDen { get; set; }

		/// <summary>
		/// Курс
		/// </summary>
		decimal Rate { get; }

		/// <summary>
		/// Артикул
		/// </summary>
		Article Article { get; set; }

		/// <summary>
		/// Порядковый номер
		/// </summary>
		int LineNr { set; get; }

		/// <summary>
		/// Процент скидки
		/// </summary>
		decimal DiscountPercent { get; set; }

		/// <summary>
		/// Сумма без НДС
		/// </summary>
		decimal NetValue { get; set; }
	}
}
