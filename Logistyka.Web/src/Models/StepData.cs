namespace Logistyka.Web.Models
{
    /// <summary>
    /// Base for multi-step models. CurrentStep starts at 1 unless given, MoveNext is defined per
    /// model, and MovePrev steps back by one but never below 1.
    /// </summary>
    public abstract class StepData : Message
    {
        protected StepData(int currentStep)
        {
            CurrentStep = currentStep;
        }

        protected StepData()
        {
            CurrentStep = 1;
        }
        public bool IsValid { get; set; } = true;

        public string ScanedCode { get; set; }
        public int CurrentStep { get; set; }
        public virtual string StepInfo
        {
            get
            {
                return null;
            }
        }

        public virtual string StepError
        {
            get
            {
                return null;
            }
        }

        public abstract void MoveNext();

        public virtual void MovePrev()
        {
            if (CurrentStep != 1)
            {
                CurrentStep--;
            }
        }
    }
}
