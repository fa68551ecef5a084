/*
 * Base for typed wrappers over host objects. Init binds the instance and the factory. The load
 * methods pass a filter string to the host's Load, and GetResult turns the returned status into a
 * Result. The type name and base id are read from the subclass's HmType attribute.
 */
using System;
using Worm;

namespace Forte.Api
{
    public class CHmObject: CObject
    {
        private const int ErrorInSystemMessage = 771;
        protected CFactory _factory;

        protected CHmObject() { }

        private string HmObjectName => TypeAttribute.Name;
        protected HmBase BaseId => TypeAttribute.BaseId;

        private HmTypeAttribute TypeAttribute => TypeHelper.GetAttribute<HmTypeAttribute>(GetType());

        public int Id => _instance.Id;

        /// <summary>
        /// Must run before Id or any load call, because those read _instance; GetResult also needs
        /// _factory for status 771.
        /// </summary>
        public void Init(object instance, CFactory factory)
        {
            _factory = factory;
            _instance = instance;
        }

        public Result LoadByShortcut(string shortcut)
        {
            // Single quotes are doubled, so O'Neil becomes kod='O''Neil'; a null shortcut gives
            // kod=''.
            return Load($"kod='{shortcut?.Replace("'", "''")}'");
        }
        
        public Result LoadById(int id)
        {
            return Load($"id={id}");
        }

        private Result Load(string loadParams)
        {
            int status = _instance.Load(loadParams);

            return GetResult("ładowaniu obiektu", loadParams, status);
        }

        protected Result GetResult(string operation, string @params, int hmRes)
        {
            Result res;
            switch (hmRes)
            {
                case 0:
                    res = new Result();
                    break;
                // For this status, the factory's queued messages become the result and the message
                // list is cleared.
                case ErrorInSystemMessage:
                    res = _factory.Messages.ToResultAndClear();
                    break;
                default:
                    res = new Result();
                    res.AddError($"Błąd przy {operation} '{HmObjectName}' parmetry:'{@params}' Błąd:{hmRes}");
                    break;
            }

            return res;
        }
    }
}
