using System;
using System.Transactions;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Extensions
{
    /// <summary>
    /// Helpers for work that writes both the MES tables and the ERP (enova).
    /// </summary>
    public static class HmSystemExtensions
    {
        /// <summary>
        /// Runs the action in one database transaction, committed only when the action succeeds;
        /// with enovaTransaction the ERP database joins it in its own transaction. An exception
        /// becomes an error of the result, and nothing is committed.
        /// </summary>
        public static Result InvokeInTransaction(this Func<Result> action, bool enovaTransaction = false)
        {
            var result = new Result();
            try
            {
                using (TransactionScope scope = Factory.Provider.CreateTransactionScope())
                using (var enova = enovaTransaction ? EnovaLoader.CreateDbTransaction() : null)
                {
                    var actionResult = action();
                    result.Append(actionResult);
                    // the caller reads what the action made (e.g. the saved issue)
                    result.Data = actionResult?.Data;
                    if (result.Succeed)
                    {
                        enova?.Commit();
                        scope.Complete();
                    }
                }
            }
            catch (Exception e)
            {
                result.AddError(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Makes the operator of the logged-in user the default ERP connection.
        /// </summary>
        public static Result SetConnection()
        {
            var user = Worm.Authentication.Session.LoggedUser as User;
            if (user == null)
                return new Result().AddError("Brak zalogowanego użytkownika.");
            return user.SetConnection(true, false);
        }

        /// <summary>
        /// A new, unsaved MES document of the definition in the store, dated now; input gives an
        /// income document, otherwise an issue.
        /// </summary>
        public static HMDocument CreateHmDocument(this Store store, DocumentDef documentDef, bool input, string description,
            IContractor contractor = null)
        {
            return new HMDocument
            {
                Name = documentDef.Shortcut,
                StoreId = store.Id,
                Date = Factory.DbNow,
                DocumentKind = input ? HMDocumentKind.Input : HMDocumentKind.Output,
                Description = description,
                ContractorId = contractor?.Id ?? DbObject.ZeroId
            };
        }
    }
}
