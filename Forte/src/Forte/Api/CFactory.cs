/*
 * Wraps the host factory instance, which reads the user name, pings the host, and sends info,
 * error and warning text to the host message list. Create builds typed CHmObject wrappers around
 * new host objects and hands each one this factory.
 */
using Worm;

namespace Forte.Api
{
    public sealed class CFactory : CObject
    {
        public CFactory(object instance) : base(instance)
        {
        }

        /// <summary>
        /// Each access builds a new Messages wrapper over _instance.komunikaty, so nothing is
        /// cached here.
        /// </summary>
        public Messages Messages =>
            new Messages(_instance.komunikaty);

        public string GetUserName()
        {
            return _instance.user;
        }

        public void Ping()
        {
            _instance.Ping();
        }

        public void AddInfo(string text)
        {
            Messages.Add(text, MessageType.Info);
        }

        public void AddError(string text)
        {
            Messages.Add(text, MessageType.Error);
        }

        public void AddWarning(string text)
        {
            Messages.Add(text, MessageType.Warning);
        }

        public void ClearMessages()
        {
            Messages.Clear();
        }
        
        public T Create<T>() where T :CHmObject, new()
        {
            T obj = new T();
            // The host type name comes from T's HmType attribute, for example BTowar for CArticle.
            var objName = Worm.TypeHelper.GetAttribute<HmTypeAttribute>(typeof(T)).Name;
            obj.Init(_instance.NewObject(objName), this);

            return obj;
        }
    }
}
