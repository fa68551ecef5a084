/*
 * Wraps a dynamically typed message collection so callers can add text with a MessageType, count
 * and clear entries, and turn them into a Result. ToResult reads each entry's tresc text and
 * status. ToResultAndClear converts first and clears afterwards, so the messages reach the Result
 * before they are removed.
 */
using System;
using System.Linq;
using Worm;

namespace Forte.Api
{
    public class Messages: CObject
    {
        public Messages(dynamic instance)
            : base((object)instance)
        {
        }

        public Int32 Count
        {
            get
            {
                return _instance.Count;
            }
        }

        public void Add(string text, MessageType type)
        {
            var xMessages = _instance.AddNew();
            xMessages.tresc = text;
            xMessages.status = type;
        }

        public void Clear()
        {
            _instance.Clear();
            _instance.Empty();
        }

        public Result ToResult()
        {
            var xResult = new Result();

            // The collection is indexed from 1, so the loop runs from 1 to Count inclusive. A
            // count of 3 reads item[1], item[2] and item[3].
            for (int i = 1; i <= _instance.Count(); i++)
            {
                var xMessages = _instance.item[i];

                switch ((MessageType)xMessages.status)
                {
                    case MessageType.Info:
                        xResult.AddInfo(xMessages.tresc);
                        break;

                    case MessageType.Warning:
                        xResult.AddWarning(xMessages.tresc);
                        break;

                    case MessageType.Error:
                        xResult.AddError(xMessages.tresc);
                        break;

                    // Statuses other than Info, Warning or Error are left out of the Result.
                    default:
                        break;
                }
            }

            return xResult;
        }

        public Result ToResultAndClear()
        {
            var xResult = ToResult();
            Clear();

            return xResult;
        }
    }
}
