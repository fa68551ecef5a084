/*
 * Models a numbered wizard that places a lot onto a scanned location. CurrentStep picks the prompt
 * in StepInfo and the check in Valid. Valid also pre-fills Quantity with the lot's remaining
 * unplaced amount whenever the lot or the article step passes. MovePrev skips the article step
 * when the lot has only one article. Save hands the chosen location, lot and quantity to
 * Location.Move.
 */
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using System;
using Lorvirix.Manufacture.Location;
using Worm;
using Location = Lorvirix.Manufacture.Location.Location;

namespace Logistyka.Web.Models
{
    public sealed class CreateLocationData : LocationBase
    {
        /// <summary>
        /// Steps run 1 to 5 in this order. The parameterless StepData constructor starts at 1,
        /// which is the lot scan.
        /// </summary>
        public const int LotStepNo = 1;
        public const int ArticleStepNo = 2;
        public const int QtyStepNo = 3;
        public const int SourceStepNo = 4;
        public const int LastStepNo = 5;

        /// <summary>
        /// Returns the prompt shown for the current step. Any step number outside 1 to 5 gives
        /// null.
        /// </summary>
        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case LotStepNo:
                        return "Zeskanuj kod partii";
                    case ArticleStepNo:
                        return "Wybierz produkt";
                    case QtyStepNo:
                        return "Podaj ilość";
                    case SourceStepNo:
                        return "Zeskanuj kod lokalizacji docelowej";
                    case LastStepNo:
                        return "Zapisz lub cofnij i zmień";
                }
                return null;
            }
        }

        public override LotGroup Lot
        {
            get
            {
                return base.Lot;
            }
        }

        /// <summary>
        /// Looks the store up by its fixed shortcut on every access. Nothing is cached here.
        /// </summary>
        internal static Store QualtiyControlRejectedStore
        {
            get
            {
                return NamedEnovaObject<Store>.Get("ODR");
            }
        }

        /// <summary>
        /// Checks only the input that belongs to the current step. Steps with no case, such as
        /// LastStepNo, return an empty, successful Result.
        /// </summary>
        protected override Result Valid()
        {
            Result result = new Result();
            switch (CurrentStep)
            {
                case LotStepNo:
                    // A lot that resolves to a new object means the scanned shortcut matched
                    // nothing, so it is reported as an error.
                    if (Lot.IsNew)
                    {
                        result.AddError("Błędny nr partii '" + CleanLotShortcut + "' / nie wystawiony dokument PW");
                    }
                    else if (result.Succeed)
                    {
                        SetQuantity();
                    }
                    break;
                case ArticleStepNo:
                    if (Article.IsNew)
                    {
                        result.AddError("Nie wybrano produktu");
                    }
                    if (result.Succeed)
                    {
                        SetQuantity();
                    }
                    break;
                case QtyStepNo:
                    // Comparing against double.Epsilon rejects zero and negative amounts. The
                    // upper bound is whatever is still left to place. For example, with 10 left,
                    // 10 passes and 12 fails.
                    if (Quantity < double.Epsilon || Quantity > Lot.GetToPlaceQty())
                    {
                        result.AddError("Ilość musi być większa od 0 i niewiększa niż pozostała ilość w partii");
                    }
                    break;
                case SourceStepNo:
                    if (Source.IsNew)
                    {
                        result.AddError("Błędny kod lokalizacji '" + ScanedCode + "'");
                    }
                    break;
            }
            return result;
        }

        public override void MovePrev()
        {
            // With a single article there was nothing to pick at the article step. This extra
            // decrement, made before the base step-back, moves back past that step as well.
            if (CurrentStep == QtyStepNo && HasOneArticle)
            {
                CurrentStep--;
            }
            base.MovePrev();
        }

        public Result Save()
        {
            // Every argument other than the target location, the lot and the quantity is passed as
            // null.
            return Location.Move(null, Source, Lot, Quantity, null, null, null);
        }

        /// <summary>
        /// Used as the default amount, so the user only edits it to place part of the lot.
        /// </summary>
        public void SetQuantity()
        {
            Quantity = Lot.GetToPlaceQty();
        }
    }
}
