/*
 * Event data carrying a newly issued client encryption key.
 */
using System;

namespace Common {
    public class NewClientEncryptionKeyEventArgs : EventArgs {
        public byte[] Key { get; set; }

        public NewClientEncryptionKeyEventArgs(byte[] key) {
            Key = key;
        }
    }
}
