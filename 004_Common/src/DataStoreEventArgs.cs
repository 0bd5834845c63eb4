/*
 * Notification payload naming a store action and the items it affected.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class DataStoreEventArgs<T> : EventArgs where T : ISellazaObject
    {
        public DataStoreEventArgsType Action { get; set; }
        public IEnumerable<T> Items { get; set; }
    }
}
