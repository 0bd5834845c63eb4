using System.Collections.Concurrent;
using BusinessLogic;
using Common;

namespace Sellaza.AndroidUI.Classes.UI.Util
{
    /// <summary>
    /// Keeps the hub's id mapping and its queue of unsent commands in the settings, each as the
    /// Base64 text of the serialised object; the subclass decides where settings are stored.
    /// An empty setting means nothing is stored and gives null.
    /// </summary>
    public abstract class SettingsManagerBase
    {
        private const string PREF_KEY_ID_MAPPING = "pref_idmapping";
        private const string PREF_KEY_MESSAGE_QUEUE = "pref_messagequeue";

        protected SettingsManagerBase()
        {
        }

        protected abstract string GetStringSetting(string key);

        protected abstract void SaveSetting(string name, string value);

        public IIdMapper<EntityType> GetIdMapping()
        {
            return (IIdMapper<EntityType>)GetObjectSetting(PREF_KEY_ID_MAPPING);
        }

        public void SetIdMapping(IIdMapper<EntityType> idMapping)
        {
            SaveObjectSetting(PREF_KEY_ID_MAPPING, idMapping);
        }

        /// <summary>
        /// The queue is kept as the array of its commands, in order, since the queue type itself
        /// cannot be serialised.
        /// </summary>
        public ConcurrentQueue<HubCommand> GetMessageQueue()
        {
            var commands = (HubCommand[])GetObjectSetting(PREF_KEY_MESSAGE_QUEUE);
            return commands == null ? null : new ConcurrentQueue<HubCommand>(commands);
        }

        public void SetMessageQueue(ConcurrentQueue<HubCommand> messageQueue)
        {
            SaveObjectSetting(PREF_KEY_MESSAGE_QUEUE, messageQueue == null ? null : messageQueue.ToArray());
        }

        private object GetObjectSetting(string key)
        {
            string value = GetStringSetting(key);
            return string.IsNullOrEmpty(value) ? null : Common.Extensions.DeserializeObjectFromBase64String(value);
        }

        private void SaveObjectSetting(string key, object value)
        {
            SaveSetting(key, value == null ? string.Empty : Common.Extensions.SerializeObjectToBase64String(value));
        }
    }
}
