/*
 * The outcome of an operation: a list of messages (errors, warnings, infos) and an optional data
 * value. It succeeds while it holds no error. The Add methods return the same instance, so calls
 * can be chained; Append and + merge another result, and a null result merges as nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Worm
{
    public class Result
    {
        public List<ResultMessage> Messages { get; } = new List<ResultMessage>();

        public object Data { get; set; }

        public bool Succeed => Messages.All(m => m.Type != ResultMessageType.Error);

        public bool Fail => !Succeed;

        public List<ResultMessage> Errors => Select(ResultMessageType.Error);

        public List<ResultMessage> Warnings => Select(ResultMessageType.Warning);

        public List<ResultMessage> ErrorsAndWarnings => Select(ResultMessageType.Error | ResultMessageType.Warning);

        private List<ResultMessage> Select(ResultMessageType types)
        {
            return Messages.Where(m => (m.Type & types) != 0).ToList();
        }

        private Result Add(ResultMessageType type, string propertyName, string text)
        {
            Messages.Add(new ResultMessage { Time = DateTime.Now, Type = type, PropertyName = propertyName, Text = text });
            return this;
        }

        private static string GetText(Exception exception)
        {
            // Inner messages are kept, since a wrapping exception (e.g. from reflection) says
            // little by itself.
            var texts = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
                texts.Add(e.Message);
            return string.Join(" ", texts.Distinct());
        }

        public Result AddError(string text) => Add(ResultMessageType.Error, null, text);

        public Result AddError(string propertyName, string text) => Add(ResultMessageType.Error, propertyName, text);

        public Result AddError(Exception exception) => Add(ResultMessageType.Error, null, GetText(exception));

        public Result AddWarning(string text) => Add(ResultMessageType.Warning, null, text);

        public Result AddWarning(string propertyName, string text) => Add(ResultMessageType.Warning, propertyName, text);

        public Result AddWarning(Exception exception) => Add(ResultMessageType.Warning, null, GetText(exception));

        public Result AddInfo(string text) => Add(ResultMessageType.Info, null, text);

        /// <summary>
        /// Adds the messages of the other result; Data stays as it is.
        /// </summary>
        public Result Append(Result other)
        {
            if (other != null && !ReferenceEquals(other, this))
                Messages.AddRange(other.Messages);
            return this;
        }

        public static Result operator +(Result left, Result right)
        {
            if (left == null)
                return right ?? new Result();
            return left.Append(right);
        }

        public void Clear()
        {
            Messages.Clear();
            Data = null;
        }

        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// One line per message, written through ResultMessage.ToString(format), e.g. "{T}: {M}".
        /// </summary>
        public string ToString(string format)
        {
            return string.Join(Environment.NewLine, Messages.Select(m => m.ToString(format)));
        }
    }
}
