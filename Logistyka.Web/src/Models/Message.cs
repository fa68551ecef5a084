/*
 * Messages for a view: warning, info and dialog texts, a submit name and buttons.
 */
#region using directives

using System.Collections.Generic;
using Logistyka.Web.ViewModel;

#endregion

namespace Logistyka.Web.Models
{
    public class Message : IMessage
    {
        public string WarningMsg { get; set; }
        public string InfoMsg { get; set; }
        public string DialogMsg { get; set; }
        public string DialogMsgRed { get; set; }
        public string SubmitName { get; set; }

        public bool HasInfo
        {
            // Concatenating the texts makes this true if any one of the four is non-empty;
            // SubmitName and Buttons are ignored.
            get { return !string.IsNullOrEmpty(WarningMsg + InfoMsg + DialogMsg + DialogMsgRed); }
        }

        public IEnumerable<Button> Buttons { get; set; }
    }
}
