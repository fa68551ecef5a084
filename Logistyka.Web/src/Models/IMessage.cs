/*
 * Warning and dialog texts, including a red dialog variant, with the submit name and buttons shown
 * with the message.
 */
using System.Collections.Generic;
using Logistyka.Web.ViewModel;

namespace Logistyka.Web.Models
{
    public interface IMessage
    {
        string WarningMsg { get; }
        string DialogMsg { get; }
        string DialogMsgRed { get; }
        string SubmitName { get; }
        IEnumerable<Button> Buttons { get; }
    }
}
