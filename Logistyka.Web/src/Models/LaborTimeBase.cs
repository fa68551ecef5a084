/*
 * Holds labor time either as minutes or as a start and finish date, with Polish display labels.
 */
namespace Logistyka.Web.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Web.Mvc;

    public class LaborTimeBase
    {


        [HiddenInput]
        [Display(Name = "Czas w minutach")]
        [DisplayFormat(DataFormatString = "0 min")]
        public int LaborTime { get; set; }

        [HiddenInput]
        [Display(Name = "Początek")]
        public DateTime? StartDate { get; set; }

        [HiddenInput]
        [Display(Name = "Koniec")]
        public DateTime? FinishDate { get; set; }

        /// <summary>
        /// Minutes take priority when positive. For example, 15 gives "15 min", while 0 with either
        /// date missing gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (LaborTime > 0)
                return string.Format("{0} min", LaborTime);
            if (StartDate.HasValue && FinishDate.HasValue)
                return string.Format("od {0:yyyy-MM-dd HH:mm} do {1:yyyy-MM-dd HH:mm}", StartDate.Value, FinishDate.Value);
            return "";
        }

    }
}
