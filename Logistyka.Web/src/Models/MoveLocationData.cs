/*
 * Drives a wizard that moves part of a lot between locations: lot, article, source location,
 * quantity, target location, then save. Valid checks the current step's input. Once the source is
 * confirmed, it pre-fills Quantity with the whole stock there, and the quantity step then caps
 * input at that amount. Target is loaded lazily from TargetId and cached. Save passes source,
 * target, lot and quantity to Location.Move, giving null as the target when it did not resolve.
 */
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Models
{
    public sealed class MoveLocationData : LocationBase
    {
        public const int LotStepNo = 1;
        public const int ArticleStepNo = 2;
        public const int SourceStepNo = 3;
        public const int QtyStepNo = 4;
        public const int TargetStepNo = 5;
        public const int LastStepNo = 6;

        /// <summary>
        /// Cache for Target; once set it is not reloaded, even if TargetId changes afterwards.
        /// </summary>
        private Location _target;

        public int TargetId { get; set; }

        public Location Target
        {
            get
            {
                // When Location.Get gives null, the fallback new Location is returned but not
                // cached, so the lookup repeats on the next read and IsNew marks the target as
                // unresolved.
                return _target ?? (_target = Location.Get(TargetId)) ?? new Location();
            }
        }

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
                    case SourceStepNo:
                        return "Zeskanuj kod lokalizacji źródłowej";
                    case QtyStepNo:
                        return "Podaj ilość";
                    case TargetStepNo:
                        return "Zeskanuj kod lokalizacji docelowej";
                    case LastStepNo:
                        return "Zapisz lub cofnij i zmień";
                    default:
                        return null;
                }
            }
        }

        public override void MovePrev()
        {
            // With a single article, stepping back from the source step passes over the article
            // step as well.
            if (CurrentStep == SourceStepNo && HasOneArticle)
            {
                CurrentStep--;
            }
            base.MovePrev();
        }

        protected override Result Valid()
        {
            Result result = new Result();

            Stock stock = Stock.Get(Source, Lot);

            switch (CurrentStep)
            {
                case LotStepNo:
                    if (Lot.IsNew)
                    {
                        result.AddError("Błędny nr partii '" + CleanLotShortcut + "'");
                    }
                    break;
                case ArticleStepNo:
                    if (Article.IsNew)
                    {
                        result.AddError("Nie wybrano produktu");
                    }
                    break;
                case SourceStepNo:
                    if (Source.IsNew)
                    {
                        result.AddError("Błędny kod lokalizacji źródłowej '" + ScanedCode + " '");
                    }
                    else if (stock == null)
                    {
                        result.AddError("Lokalizacja nie zawiera partii");
                    }

                    // Stock is dereferenced only when neither error was added, so Quantity is set
                    // only for a known location that holds the lot.
                    if (result.Succeed)
                    {
                        Quantity = stock.Quantity;
                    }
                    break;
                case QtyStepNo:
                    // E.g. with 8 in the source location, 0 and 9 are rejected and 8 is accepted.
                    if (Quantity <= 0)
                    {
                        result.AddError("Ilość musi być większa od 0");
                    }
                    else if (Quantity > stock.Quantity)
                    {
                        result.AddError("Ilość musi być nie większa niż ilość w lokalizacji");
                    }
                    break;
                case TargetStepNo:
                    if (Target.IsNew)
                    {
                        result.AddError("Błędny kod lokalizacji docelowej '" + ScanedCode + "'");
                    }
                    break;
            }

            return result;
        }

        public Result Save()
        {
            Location target = Target;
            return Location.Move(Source, target.IsNew ? null : target, Lot, Quantity);
        }
    }
}
