/*
 * Drives a location wizard: MoveNext advances only when the subclass's Valid succeeds. It skips
 * past step 2 when the lot has one article and stops at step 6.
 */
using Worm;

namespace Logistyka.Web.Models;

public abstract class LocationBase : LocationData
{
    public override void MoveNext()
    {
        IsValid = Valid().Succeed;

        if (IsValid && CurrentStep == 1 && HasOneArticle)
        {
            ArticleId = Lot.ArticleId;
            CurrentStep++;
        }

        if (CurrentStep != 6 && IsValid)
        {
            CurrentStep++;
        }
    }

    protected abstract Result Valid();

    public override string StepError
    {
        get
        {
            return Valid().ToString();
        }
    }
}
