using System;
using System.Collections.Generic;
using Brimerix.Swig.common;
using Brimerix.Swig.input;
using Brimerix.UiCommon;

namespace Brimerix.InputWrapper
{
    public class RemoteDeviceEntities : IRemoteDeviceEntities
    {
        private readonly Dictionary<string, HIDDeviceClient> _deviceClients = new Dictionary<string, HIDDeviceClient>();
        private readonly Dictionary<string, HIDReportProvider> _reportProviders = new Dictionary<string, HIDReportProvider>();

        public HIDDeviceClient GetHidDeviceClient(string address)
        {
            return Get(_deviceClients, address);
        }

        public HIDDeviceClient AddHidDeviceClient(string address, Action<error_code> onDisconnected)
        {
            return Add(_deviceClients, address, new HIDDeviceClient(address, onDisconnected));
        }

        public void RemoveHidDeviceClient(string address)
        {
            Remove(_deviceClients, address);
        }

        public HIDReportProvider GetHidReportProvider(string address = "")
        {
            return Get(_reportProviders, address);
        }

        public HIDReportProvider AddHidReportProvider(string address, bool isIos)
        {
            return Add(_reportProviders, address, new HIDReportProvider(address, isIos));
        }

        public void RemoveHidReportProvider(string address)
        {
            Remove(_reportProviders, address);
        }

        public void RemoveAll()
        {
            Logger.LogFunction();
            RemoveAll(_deviceClients);
            RemoveAll(_reportProviders);
        }

        private static T Get<T>(Dictionary<string, T> entities, string address) where T : class
        {
            lock (entities)
            {
                return entities.TryGetValue(address, out T entity) ? entity : null;
            }
        }

        /// <summary>
        /// An entity already kept for the address is disposed and replaced.
        /// </summary>
        private static T Add<T>(Dictionary<string, T> entities, string address, T entity) where T : IDisposable
        {
            Logger.Log($"{typeof(T).Name} for '{address}'");
            Remove(entities, address);
            lock (entities)
            {
                entities[address] = entity;
            }
            return entity;
        }

        private static void Remove<T>(Dictionary<string, T> entities, string address) where T : IDisposable
        {
            T entity;
            lock (entities)
            {
                if (!entities.TryGetValue(address, out entity))
                {
                    return;
                }
                entities.Remove(address);
            }
            entity.Dispose();
        }

        private static void RemoveAll<T>(Dictionary<string, T> entities) where T : IDisposable
        {
            List<T> removed;
            lock (entities)
            {
                removed = new List<T>(entities.Values);
                entities.Clear();
            }
            removed.ForEach(entity => entity.Dispose());
        }
    }
}
