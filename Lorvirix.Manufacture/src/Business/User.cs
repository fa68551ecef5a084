/*
 * Użytkownik produkcji: a Worm user with a PIN, an ERP (enova) operator and optionally the
 * production employee he is.
 */
using System;
using Hydra.Core;
using Hydra.Enova;
using Worm;
using Worm.Tools;
using Worm.Ui.Core;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("User")]
    public class User : LorvirixUser<User>
    {
        private Operator _operator;
        private Employee _employee;

        [DbField]
        public int EmployeeId { get; set; }

        /// <summary>
        /// The enova operator the user works as; null when none is set.
        /// </summary>
        public Operator Operator
        {
            get => _operator ?? (_operator = DbObject<Operator>.Get(OperatorId));
            set { OperatorId = value?.Id; _operator = value; }
        }

        public Employee Employee
        {
            get => _employee ?? (_employee = DbObject<Employee>.Get(EmployeeId));
            set { EmployeeId = value?.Id ?? ZeroId; _employee = value; }
        }

        public bool IsSupervisor()
        {
            return Employee?.IsSupervisor() ?? false;
        }

        public bool IsTech()
        {
            return Employee?.IsTech() ?? false;
        }

        /// <summary>
        /// Connects to enova as the user's operator: by the operator's Windows account when the
        /// operator is integrated, otherwise by his name and password. asDefault makes the
        /// connection the default one of the ERP; check opens a session to prove it.
        /// </summary>
        public Result SetConnection(bool asDefault, bool check)
        {
            var result = new Result();
            var op = Operator;
            if (op == null)
                return result.AddError($"Nieustawiony operator enova dla użytkownika {LoginName}.");
            var company = EnovaLoader.DefaultCredential?.Company ?? ManufactureModule.CompanyName;
            if (string.IsNullOrEmpty(company))
                return result.AddError("Nieustawiona baza danych (firma) enova.");
            var password = string.IsNullOrEmpty(EncryptedOperatorPassword) ? string.Empty : OperatorCrypto.DecryptBase64String(EncryptedOperatorPassword);
            var credential = new SessionCredential(company, op.Name, password, IsOperatorIntegrated);
            EnovaLoader.Load();
            if (check)
            {
                try
                {
                    using (EnovaLoader.CreateSession(credential, true))
                    {
                    }
                }
                catch (Exception e)
                {
                    return result.AddError($"Nie można połączyć się z enova jako operator {op.Name}: {e.Message}");
                }
            }
            if (asDefault)
                EnovaLoader.SetConnection(credential.Company, credential.User, credential.Password, credential.Integrated);
            result.Data = credential;
            return result;
        }

        private static Crypto OperatorCrypto => new AesCrypto(null);

        public override void Clear()
        {
            base.Clear();
            _operator = null;
            _employee = null;
        }
    }
}
